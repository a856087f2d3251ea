using System;
namespace talvoria {
	/// <summary>
	/// Stores information about an address, including the
	/// friendly name of the address, the address itself,
	/// an ID part of the address and the type of address.
	/// </summary>
internal sealed class ixP : RBk {
		/// <summary>
		/// Indicates that the address is in a TO field.
		/// </summary>
		public const int T = 0;
		/// <summary>
		/// Indicates that the address is in a FROM field.
		/// </summary>
		public const int M = 1;
		/// <summary>
		/// Indicates that the address is in a CC field.
		/// </summary>
		public const int J = 2;
		/// <summary>
		/// Each field defaults to an empty string, and the shorter constructors pass "" for the
		/// values they omit. The getters can return null only when a caller supplies null.
		/// </summary>
		private string friendlyName = "";
		private string address = "";
		private string idPart = "";
		/// <summary>
		/// The type is expected to be T (0), M (1) or J (2), but no constructor or setter checks
		/// the range.
		/// </summary>
		private int type;
		/// <summary>
		/// Initializes an empty new instance.
		/// </summary>
		public ixP() : this("", "", "", 0) {
		}
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="address">
		/// The address.
		/// </param>
		public ixP(string address) : this("", address, "", 0) {
		}
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="address">
		/// The address.
		/// </param>
		/// <param name="type">
		/// The address type.
		/// </param>
		public ixP(string address, int type) : this("", address, "", type) {
		}
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="friendlyName">
		/// The friendly name.
		/// </param>
		/// <param name="address">
		/// The address.
		/// </param>
		/// <param name="idPart">
		/// The id part.
		/// </param>
		/// <param name="type">
		/// The address type.
		/// </param>
		public ixP(string friendlyName, string address, string idPart, int type) {
			// All the other constructors chain here with "" for the missing parts and 0 (TO) for
			// the missing type.
			this.friendlyName = friendlyName;
			this.address = address;
			this.idPart = idPart;
			this.type = type;
		}
		/// <summary>
		/// Returns the friendly name.
		/// </summary>
		/// <returns>
		/// A string representing the friendly name.
		/// </returns>
		public string Y() {
			return friendlyName;
		}
		/// <summary>
		/// Returns the address.
		/// </summary>
		/// <returns>
		/// A string representing an email address.
		/// </returns>
		public string h() {
			return address;
		}
		/// <summary>
		/// Returns the ID part.
		/// </summary>
		/// <returns>
		/// A string representing the ID part of
		/// an email address.
		/// </returns>
		public string U() {
			return idPart;
		}
		/// <summary>
		/// Returns the type.
		/// </summary>
		/// <returns>
		/// An integer that is 0 (for TO), 1 (for FROM)
		/// or 2 (for CC).
		/// </returns>
		public int g() {
			return type;
		}
		/// <summary>
		/// Sets the friendly name.
		/// </summary>
		/// <param name="friendlyName">
		/// A string representing the friendly name.
		/// </param>
		public void h(string friendlyName) {
			this.friendlyName = friendlyName;
		}
		/// <summary>
		/// Sets the address.
		/// </summary>
		/// <param name="address">
		/// A string representing an email address.
		/// </param>
		public void v(string address) {
			this.address = address;
		}
		/// <summary>
		/// Sets the ID part.
		/// </summary>
		/// <param name="idPart">
		/// A string representing the ID part of
		/// an email address.
		/// </param>
		public void K(string idPart) {
			this.idPart = idPart;
		}
		/// <summary>
		/// Sets the type.
		/// </summary>
		/// <param name="type">
		/// An integer that is 0 (for TO), 1 (for FROM)
		/// or 2 (for CC).
		/// </param>
		public void p(int type) {
			this.type = type;
		}
		/// <summary>
		/// Returns a string representing the full email address
		/// as you would type it in an email message.
		/// </summary>
		/// <returns>
		/// A string representing an email address.
		/// </returns>
		public string e() {
			if (friendlyName.Length > 0) {
				return "\"" + friendlyName + "\" <" + address + ">";
			}
			return address;
		}
		/// <summary>
		/// Returns whether this address is equal to the given
		/// object.
		/// </summary>
		/// <returns>
		/// Whether the object is equal.
		/// </returns>
		public override bool Equals(object obj) {
			if (obj is ixP) {
				ixP other = (ixP)obj;
				// Equality looks only at the address and the type. The friendly name and ID part
				// are ignored, so the same address in the same field matches. The address
				// comparison is ordinal and case-sensitive, and it throws if this address is null.
				return address.Equals(other.h()) && type == other.g();
			}
			return false;
		}
		/// <summary>
		/// Returns the hash code.
		/// </summary>
		/// <returns>
		/// A hash code.
		/// </returns>
		public override int GetHashCode() {
			// The hash uses the same two fields as Equals, so equal instances hash alike. The null
			// check lets a null address hash as 0.
			return (address != null ? address.GetHashCode() : 0) ^ type;
		}
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns>
		/// A copy of this object.
		/// </returns>
		public override object Clone() {
			// A shallow copy is enough because every field is a string or an int.
			return this.MemberwiseClone();
		}
	}
}
