/*
 * Holds one metadata name and value, each in an RBx holder, with a Clone that gives the copy new
 * holders.
 */
using System;

namespace talvoria {

	internal sealed class MetadataHeader : ICloneable {

		private RBx name = new RBx();
		private RBx value = new RBx();

		public MetadataHeader() {
		}

		public MetadataHeader(String name, String value) {
			setName(name);
			setValue(value);
		}

		public String getName() {
			return name.f();
		}

		/// <summary>
		/// When Af matches one of two known metadata prefixes, R gets that prefix's length, 11 or
		/// 12 characters; only the first match is handled.
		/// </summary>
		public void setName(String name) {
			this.name.q(name);
			if (this.name.Af("x-amz-meta-")) {
				this.name.R(11);
				return;
			}
			if (this.name.Af("x-goog-meta-")) {
				this.name.R(12);
			}
		}

		public String getValue() {
			return value.f();
		}

		public void setValue(String value) {
			this.value.q(value);
		}

		public object Clone() {
			MetadataHeader copy = (MetadataHeader)MemberwiseClone();
			copy.name = new RBx();
			copy.name.q(name.f());
			copy.value = new RBx();
			copy.value.q(value.f());
			return copy;
		}
	}
}
