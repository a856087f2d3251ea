/*
 * Keeps an object's retention time, conditional hold, legal hold and SHA256 value, each in an RBx
 * holder; Compliance fills all four from a read reply and writes the first three into a put body.
 */
using System;

namespace talvoria {

	internal sealed class ObjectComplianceConfiguration : ICloneable {

		private RBx retentionTime = new RBx();
		private RBx conditionalHold = new RBx();
		private RBx legalHold = new RBx();
		private RBx sha256 = new RBx();

		public ObjectComplianceConfiguration() {
		}

		/// <summary>
		/// sha256 has no constructor parameter; it is set only through setSha256.
		/// </summary>
		public ObjectComplianceConfiguration(String retentionTime, String conditionalHold,
				String legalHold) {

			this.retentionTime.q(retentionTime);
			this.conditionalHold.q(conditionalHold);
			this.legalHold.q(legalHold);
		}

		public void reset() {
			this.retentionTime.w();
			this.conditionalHold.w();
			this.legalHold.w();
			this.sha256.w();
		}

		public String getRetentionTime() {
			return this.retentionTime.f();
		}

		public String getConditionalHold() {
			return this.conditionalHold.f();
		}

		public String getLegalHold() {
			return this.legalHold.f();
		}

		public String getSha256() {
			return this.sha256.f();
		}

		public void setRetentionTime(String retentionTime) {
			this.retentionTime.q(retentionTime);
		}

		public void setConditionalHold(String conditionalHold) {
			this.conditionalHold.q(conditionalHold);
		}

		public void setLegalHold(String legalHold) {
			this.legalHold.q(legalHold);
		}

		public void setSha256(String sha256) {
			this.sha256.q(sha256);
		}

		/// <summary>
		/// MemberwiseClone copies references, so the clone points at the same four holders as this
		/// object.
		/// </summary>
		public object Clone() {
			return MemberwiseClone();
		}
	}
}
