/*
 * Holds a bucket's name, creation date, owner id and owner name, each in its own RBx holder behind
 * string getters and setters; Bucket derives from it and adds nothing.
 */
using System;

namespace talvoria {

	internal class BucketInfo : ICloneable {

		private RBx name = new RBx();
		private RBx creationDate = new RBx();
		private RBx ownerId = new RBx();
		private RBx ownerName = new RBx();

		/// <summary>
		/// The default constructor leaves all four holders as newly created, so each getter returns
		/// whatever a new RBx gives from f.
		/// </summary>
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
		/// The clone gets its own RBx buffers, filled with this object's fields.
		/// </summary>
		public object Clone() {
			// MemberwiseClone alone would leave the copy pointing at these same four holders, so
			// each is replaced right after with a new one filled from this object.
			BucketInfo copy = (BucketInfo)MemberwiseClone();
			copy.name = new RBx();
			copy.name.q(name.f());
			copy.creationDate = new RBx();
			copy.creationDate.q(creationDate.f());
			copy.ownerId = new RBx();
			copy.ownerId.q(ownerId.f());
			copy.ownerName = new RBx();
			copy.ownerName.q(ownerName.f());
			return copy;
		}
	}
}
