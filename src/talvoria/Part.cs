/*
 * Adds no members to PartInfo; both constructors pass straight through to it.
 */
using System;

namespace talvoria {

	internal sealed class Part : PartInfo {

		public Part() {
		}

		public Part(int partNumber, String eTag, String lastModified, long size,
				String name, String ownerId, String ownerName)
				: base(partNumber, eTag, lastModified, size, name, ownerId, ownerName) {
		}
	}
}
