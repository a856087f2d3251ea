/*
 * Holds one part's number, size, name, ETag, last-modified text and owner id and name, with
 * getters, setters and a shallow Clone.
 */
using System;

namespace talvoria {

	internal class PartInfo : ICloneable {

		private int partNumber;
		private long size;
		private RBx name = new RBx();
		private RBx eTag = new RBx();
		private RBx lastModified = new RBx();
		private RBx ownerName = new RBx();
		private RBx ownerId = new RBx();

		/// <summary>
		/// The default constructor leaves partNumber and size at 0.
		/// </summary>
		public PartInfo() {
		}

		/// <summary>
		/// Parameter order is partNumber, eTag, lastModified, size, name, then ownerId before
		/// ownerName; callers must match it, since all five texts are strings.
		/// </summary>
		public PartInfo(int partNumber, String eTag, String lastModified, long size,
				String name, String ownerId, String ownerName) {
			this.partNumber = partNumber;
			this.eTag.q(eTag);
			this.lastModified.q(lastModified);
			this.size = size;
			this.name.q(name);
			this.ownerId.q(ownerId);
			this.ownerName.q(ownerName);
		}

		public String getName() {
			return name.f();
		}

		public String getETag() {
			return eTag.f();
		}

		public String getLastModified() {
			return lastModified.f();
		}

		public String getOwnerName() {
			return ownerName.f();
		}

		public String getOwnerId() {
			return ownerId.f();
		}

		public int getPartNumber() {
			return this.partNumber;
		}

		public long getSize() {
			return size;
		}

		public void setName(String name) {
			this.name.q(name);
		}

		public void setETag(String eTag) {
			this.eTag.q(eTag);
		}

		public void setLastModified(String lastModified) {
			this.lastModified.q(lastModified);
		}

		public void setOwnerName(String ownerName) {
			this.ownerName.q(ownerName);
		}

		public void setOwnerId(String ownerId) {
			this.ownerId.q(ownerId);
		}

		public void setPartNumber(int partNumber) {
			this.partNumber = partNumber;
		}

		public void setSize(long size) {
			this.size = size;
		}

		/// <summary>
		/// MemberwiseClone copies partNumber and size, but the five holders are shared with this
		/// object by reference.
		/// </summary>
		public object Clone() {
			return MemberwiseClone();
		}
	}
}
