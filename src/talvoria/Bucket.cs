/*
 * Adds no members to BucketInfo; both constructors pass straight through to it.
 */
using System;

namespace talvoria {

	internal sealed class Bucket : BucketInfo {

		public Bucket() {
		}

		public Bucket(String name, String creationDate, String ownerId, String ownerName)
				: base(name, creationDate, ownerId, ownerName) {
		}
	}
}
