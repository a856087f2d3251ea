using System;

namespace talvoria {

	/// <summary>
	/// One entry from a bucket listing, with every field held as a string.
	/// </summary>
	internal class BucketInfo : ICloneable {

		private RBx name = new RBx();
		private RBx creationDate = new RBx();
		private RBx ownerId = new RBx();
		private RBx ownerName = new RBx();

		public BucketInfo() {
		}

		public BucketInfo(String name, String creationDate, String ownerId, String ownerName) {
			this.name.q(name);
			this.creationDate.q(creationDate);
			this.ownerId.q(ownerId);
			this.ownerName.q(ownerName);
		}

		public String getName() {
			return name.f();
		}

		public void setName(String name) {
			this.name.q(name);
		}

		public String getCreationDate() {
			return creationDate.f();
		}

		public void setCreationDate(String creationDate) {
			this.creationDate.q(creationDate);
		}

		public String getOwnerId() {
			return ownerId.f();
		}

		public void setOwnerId(String ownerId) {
			this.ownerId.q(ownerId);
		}

		public String getOwnerName() {
			return ownerName.f();
		}

		public void setOwnerName(String ownerName) {
			this.ownerName.q(ownerName);
		}

		/// <summary>
		/// Shallow copy: the clone shares its RBx buffers with this object.
		/// </summary>
		public object Clone() {
			return MemberwiseClone();
		}
	}
}
