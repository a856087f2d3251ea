/*
 * Holds one object version's listing data: name, ETag, size, owner, dates, storage class, user
 * metadata, version id and a compliance config string, plus delete-marker and availability flags.
 * Both constructors call clear first, so every new record starts from the same defaults before
 * values are set.
 */
using System;

namespace talvoria {

	internal class ObjectVersion : ICloneable {

		private bool deleteMarker;
		/// <summary>
		/// True by default; clear sets it back to true, while deleteMarker starts false.
		/// </summary>
		private bool availableForVersionId;
		private long size;
		private RBx lastModified = new RBx();
		private RBx eTag = new RBx();
		private RBx name = new RBx();
		private RBx userMetadata = new RBx();
		private RBx storageClass = new RBx();
		private RBx owner = new RBx();
		private RBx versionId = new RBx();
		/// <summary>
		/// Not a constructor parameter; it is set only through setComplianceConfig.
		/// </summary>
		private RBx complianceConfig = new RBx();

		public ObjectVersion() {
			clear();
		}

		/// <summary>
		/// Arguments are applied through the setters after clear, in parameter order.
		/// </summary>
		public ObjectVersion(String name, String eTag, long size, String owner,
				String lastModified, String storageClass, String userMetadata,
				String versionId) {

			clear();
			setName(name);
			setETag(eTag);
			setSize(size);
			setOwner(owner);
			setLastModified(lastModified);
			setStorageClass(storageClass);
			setUserMetadata(userMetadata);
			setVersionId(versionId);
        }

		/// <summary>
		/// Resets both flags and size and calls w on all eight holders.
		/// </summary>
		public void clear() {
			deleteMarker = false;
			availableForVersionId = true;
			size = 0L;
			lastModified.w();
			eTag.w();
			name.w();
			userMetadata.w();
			storageClass.w();
			owner.w();
			versionId.w();
			complianceConfig.w();
		}

		public bool isDeleteMarker() {
			return deleteMarker;
		}

		public void setIsDeleteMarker(bool deleteMarker) {
			this.deleteMarker = deleteMarker;
		}

		public String getLastModified() {
			return lastModified.f();
		}

		public void setLastModified(String lastModified) {
			this.lastModified.q(lastModified);
		}

		public String getETag() {
			return eTag.f();
		}

		public void setETag(String eTag) {
			this.eTag.q(eTag);
		}

		public bool isAvailableForVersionId() {
			return availableForVersionId;
		}

		public void setAvailableForVersionId(bool availableForVersionId) {
			this.availableForVersionId = availableForVersionId;
		}

		public String getName() {
			return name.f();
		}

		public void setName(String name) {
			this.name.q(name);
		}

		public String getUserMetadata() {
			return userMetadata.f();
		}

		public void setUserMetadata(String userMetadata) {
			this.userMetadata.q(userMetadata);
		}

		public String getStorageClass() {
			return storageClass.f();
		}

		public void setStorageClass(String storageClass) {
			this.storageClass.q(storageClass);
		}

		public long getSize() {
			return size;
		}

		public void setSize(long size) {
			this.size = size;
		}

		public String getOwner() {
			return owner.f();
		}

		public void setOwner(String owner) {
			this.owner.q(owner);
		}

		public String getVersionId() {
			return versionId.f();
		}

		public void setVersionId(String versionId) {
			this.versionId.q(versionId);
		}

		public String getComplianceConfig() {
			return complianceConfig.f();
		}

		public void setComplianceConfig(String complianceConfig) {
			this.complianceConfig.q(complianceConfig);
		}

		/// <summary>
		/// Virtual so a derived class can override it; MemberwiseClone leaves the clone sharing the
		/// same holders as this object.
		/// </summary>
		public virtual Object Clone() {
			return MemberwiseClone();
		}
	}
}
