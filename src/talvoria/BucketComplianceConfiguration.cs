/*
 * Keeps one bucket's compliance settings: five strings, each in its own RBx holder, plus an
 * integer day count, with getters, setters, reset and a Clone that copies the holders. Compliance
 * fills it from a read reply and serializes it into a put body. RetentionDays uses -1 for not set:
 * the default constructor and reset put it there, and the put path writes the value only when it
 * is above -1.
 */
using System;

namespace talvoria {

	internal sealed class BucketComplianceConfiguration : ICloneable {

		private int retentionDays;
		private RBx status = new RBx();
		private RBx lockTime = new RBx();
		/// <summary>
		/// isLocked has no constructor parameter, so it only gets a value from setIsLocked or from
		/// a compliance read.
		/// </summary>
		private RBx isLocked = new RBx();
		private RBx conditionalHold = new RBx();
		private RBx deleteAfterRetention = new RBx();

		public BucketComplianceConfiguration() {
			this.retentionDays = -1;
		}

		public BucketComplianceConfiguration(String status, String lockTime,
				int retentionDays, String conditionalHold, String deleteAfterRetention) {

			this.status.q(status);
			this.lockTime.q(lockTime);
			this.retentionDays = retentionDays;
			this.conditionalHold.q(conditionalHold);
			this.deleteAfterRetention.q(deleteAfterRetention);
		}

		public void reset() {
			this.status.w();
			this.lockTime.w();
			this.isLocked.w();
			this.retentionDays = -1;
			this.conditionalHold.w();
			this.deleteAfterRetention.w();
		}

		public String getStatus() {
			return this.status.f();
		}

		public String getLockTime() {
			return this.lockTime.f();
		}

		public String getIsLocked() {
			return this.isLocked.f();
		}

		public int getRetentionDays() {
			return this.retentionDays;
		}

		public String getConditionalHold() {
			return this.conditionalHold.f();
		}

		public String getDeleteAfterRetention() {
			return this.deleteAfterRetention.f();
		}

		public void setStatus(String status) {
			this.status.q(status);
		}

		public void setLockTime(String lockTime) {
			this.lockTime.q(lockTime);
		}

		public void setIsLocked(String isLocked) {
			this.isLocked.q(isLocked);
		}

		public void setRetentionDays(int retentionDays) {
			this.retentionDays = retentionDays;
		}

		public void setConditionalHold(String conditionalHold) {
			this.conditionalHold.q(conditionalHold);
		}

		public void setDeleteAfterRetention(string deleteAfterRetention) {
			this.deleteAfterRetention.q(deleteAfterRetention);
		}

		/// <summary>
		/// Copy whose RBx fields are separate holders, so the clone and this object do not share them.
		/// </summary>
		public object Clone() {
			// MemberwiseClone copies retentionDays and the five holder references; each reference
			// is then swapped for a new holder.
			BucketComplianceConfiguration copy = (BucketComplianceConfiguration)MemberwiseClone();
			copy.status = copyOf(this.status);
			copy.lockTime = copyOf(this.lockTime);
			copy.isLocked = copyOf(this.isLocked);
			copy.conditionalHold = copyOf(this.conditionalHold);
			copy.deleteAfterRetention = copyOf(this.deleteAfterRetention);
			return copy;
		}

		/// <summary>
		/// Builds a fresh holder carrying the source's current text, read through f and written
		/// through q.
		/// </summary>
		private static RBx copyOf(RBx source) {
			RBx copy = new RBx();
			copy.q(source.f());
			return copy;
		}
	}

}
