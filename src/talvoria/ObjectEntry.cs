/*
 * Adds no members to ObjectVersion; it only supplies constructors.
 */
using System;

namespace talvoria {

	internal sealed class ObjectEntry : ObjectVersion {

		public ObjectEntry() { }

		/// <summary>
		/// Name-only form: every other string is empty and size is 0.
		/// </summary>
		public ObjectEntry(String name) : this(name, "", 0L, "", "",
				"", "", "") {
		}

		public ObjectEntry(
				String name,
				String eTag,
				long size,
				String owner,
				String lastModified,
				String storageClass,
				String userMetadata,
				String versionId) : base(name, eTag, size, owner, lastModified,
				storageClass, userMetadata, versionId) {
		}
	}
}
