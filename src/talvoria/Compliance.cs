/*
 * Gives the ijB base its Bucket, ObjectEntry and Part types and lists, and adds compliance reads
 * and writes plus bucket and object renames. Each request method builds resource text into an RBx
 * buffer with I, adds terms through Qs or n, and finally calls ((iAD)this).g with that text, an
 * operation code and a body. doGetCompliance fills the two configuration objects held here from
 * the reply, and doPutCompliance serializes those same objects, so callers set them before a put.
 */
using System;

namespace talvoria
{
    internal sealed class Compliance : ijB<Bucket, ObjectEntry, Part> {
		private const string KEY_DESTINATION = "Destination";
		private const string KEY_COMPLIANCE = "compliance";

        /// <summary>
        /// Decides whether object renames add the Overwrite header; init sets it to true and QZ
        /// reads or changes it through the OverwriteOnRename property.
        /// </summary>
        private bool overwriteOnRename;
        /// <summary>
        /// Set only when the activator given to the constructor implements iHi; b and Cb forward to
        /// it and drop events while it is null.
        /// </summary>
        private iHi listener;
        private RCi buckets = new RCi();
        private RCi objects = new RCi();
        private RCi parts = new RCi();

		/// <summary>
		/// Both objects are filled in place by doGetCompliance; the setters store the caller's
		/// instance by reference, so later reads, tC and init also change that caller's object.
		/// </summary>
		private BucketComplianceConfiguration complianceConfiguration = new BucketComplianceConfiguration();
		private ObjectComplianceConfiguration objectComplianceConfiguration = new ObjectComplianceConfiguration();

        public Compliance(Object activator, Object parent) : base(activator, parent, 3) {
            if(activator is iHi) {
                listener = (iHi) activator;
            }
            init();
        }

        private void init() {
            overwriteOnRename = true;
			complianceConfiguration.reset();
			objectComplianceConfiguration.reset();
        }

        /// <summary>
        /// Each factory call returns a new, empty record, and the three accessors below always
        /// return this instance's own lists.
        /// </summary>
        protected internal override Bucket rr() {
            return new Bucket();
        }

        protected internal override ObjectEntry rO() {
            return new ObjectEntry();
        }

        protected internal override Part rE() {
            return new Part();
        }

        protected internal override RCi rQ() {
            return buckets;
        }

        protected internal override RCi rk() {
            return objects;
        }

        protected internal override RCi rP() {
            return parts;
        }

		public BucketComplianceConfiguration getCompliance() {
			return complianceConfiguration;
		}
		public void setCompliance(BucketComplianceConfiguration complianceConfiguration) {
			this.complianceConfiguration = complianceConfiguration;
		}

		public ObjectComplianceConfiguration getObjectCompliance() {
			return objectComplianceConfiguration;
		}
		public void setObjectCompliance(ObjectComplianceConfiguration objectComplianceConfiguration) {
			this.objectComplianceConfiguration = objectComplianceConfiguration;
		}

		/// <summary>
		/// Runs the base tC first, then init, so the rename flag returns to true and both
		/// configurations are reset.
		/// </summary>
		public override void tC() {
		    base.tC();
		    init();
		}

		/// <summary>
		/// For OverwriteOnRename, a true property.T() returns the flag as "True" or "False";
		/// otherwise property.U() is stored and an empty string returned.
		/// </summary>
		protected internal override String QZ(RHB property) {
			if (property.w("OverwriteOnRename")) {
				if (property.T()) {
					return overwriteOnRename.ToString();
				}
				overwriteOnRename = property.U();
			} else {
				// These names are rejected with error 202 instead of reaching the base; every
				// other name goes to base.QZ.
				if (property.w("EnableTransferAcceleration") || property.w("UseTransferAcceleration") || property.w("StorageClass")
						|| property.w("ProductToken") || property.w("UserToken") || property.w("UseServerSideEncryption")) {
					throw new RBi(202, "Unknown config property name \"" + property.f() + "\".");
				}
				return base.QZ(property);
			}
			return "";
		}

		public void doGetCompliance(String bucketName) {
			Gx();

			// Config control terms
			RBx buf = new RBx();
			I(base.W.f(), bucketName, buf);
			Qs(KEY_COMPLIANCE, "");

			// Configure request
			((iAD)this).g(buf.f(), 1, "");
			// A reply is read as a bucket or an object configuration, never both; the matching
			// object is reset first so RetentionDays stays -1 unless this reply carries it.
			if (J("/BucketComplianceConfiguration")) {
				complianceConfiguration.reset();
				if (R("/BucketComplianceConfiguration/Status")) {
					complianceConfiguration.setStatus(o());
				}
				if (R("/BucketComplianceConfiguration/LockTime")) {
					complianceConfiguration.setLockTime(o());
				}
				if (R("/BucketComplianceConfiguration/IsLocked")) {
					complianceConfiguration.setIsLocked(o());
				}
				if (R("/BucketComplianceConfiguration/RetentionDays")) {
					complianceConfiguration.setRetentionDays(xe());
				}
				if (R("/BucketComplianceConfiguration/ConditionalHold")) {
					complianceConfiguration.setConditionalHold(o());
				}
				if (R("/BucketComplianceConfiguration/DeleteAfterRetention")) {
					complianceConfiguration.setDeleteAfterRetention(o());
				}
			} else if (J("/ObjectComplianceConfiguration")) {
				objectComplianceConfiguration.reset();
				if (R("/ObjectComplianceConfiguration/RetentionTime")) {
					objectComplianceConfiguration.setRetentionTime(o());
				}
				if (R("/ObjectComplianceConfiguration/ConditionalHold")) {
					objectComplianceConfiguration.setConditionalHold(o());
				}
				if (R("/ObjectComplianceConfiguration/LegalHold")) {
					objectComplianceConfiguration.setLegalHold(o());
				}
				if (R("/ObjectComplianceConfiguration/SHA256")) {
					objectComplianceConfiguration.setSha256(o());
				}
			}
		}

        /// <summary>
        /// Unlike the object renames, this builds the buffer from bucketName with an empty second
        /// argument, and skips Gx and the Overwrite header.
        /// </summary>
        public void doRenameBucket(String bucketName, String destination) {
			RBx buf = new RBx();
			I(bucketName, "", buf);
			n(KEY_DESTINATION, destination);
			((iAD)this).g(buf.f(), 8, "");
        }

        /// <summary>
        /// Passes true, so the prefix header is added; doRenameObjectFullPath passes false and
        /// leaves it out.
        /// </summary>
        public void doRenameObject(String objectName, String objectNameDest) {
            doRenameObject(objectName, objectNameDest, true);
        }

        public void doRenameObjectFullPath(String objectName, String objectNameDest) {
            doRenameObject(objectName, objectNameDest, false);
        }

		public void doPutCompliance(String bucketName) {
			Gx();

			// Config control terms
			RBx buf = new RBx();
			iww xw = new iww();
			I(base.W.f(), bucketName, buf);
			Qs(KEY_COMPLIANCE, "");
			xw.v(false);

			// The result of T(bucketName) picks the body: 0 gives a BucketComplianceConfiguration
			// element, anything else an ObjectComplianceConfiguration element.
			if (((RHH)this).T(bucketName) == 0) {
				xw.e("BucketComplianceConfiguration");
				xw.w("Status", complianceConfiguration.getStatus());
				// When xw.Ah("disabled") is true only Status is written; otherwise the other
				// bucket fields follow it.
				if (!xw.Ah("disabled")) {
					xw.w("LockTime", complianceConfiguration.getLockTime());
					if (complianceConfiguration.getRetentionDays() > -1) {
						xw.o("RetentionDays", complianceConfiguration.getRetentionDays());
					}
					xw.w("ConditionalHold", complianceConfiguration.getConditionalHold());
					xw.w("DeleteAfterRetention", complianceConfiguration.getDeleteAfterRetention());
				}
				xw.w("BucketComplianceConfiguration");
			} else {
				xw.e("ObjectComplianceConfiguration");
				xw.w("RetentionTime", objectComplianceConfiguration.getRetentionTime());
				xw.w("ConditionalHold", objectComplianceConfiguration.getConditionalHold());
				xw.w("LegalHold", objectComplianceConfiguration.getLegalHold());
				xw.w("ObjectComplianceConfiguration");
			}

			// Configure request
			((iAD)this).g(buf.f(), 5, xw.f());
		}

		private void doRenameObject(String objectName, String objectNameDest, bool prefix) {
			Gx();

			// Config control terms
			RBx buf = new RBx();
			I(base.W.f(), objectName, buf);
			n(KEY_DESTINATION, objectNameDest);
			if (overwriteOnRename) {
				n("Overwrite", "true");
			}
			if (prefix) {
				n("X-Wasabi-Prefix", "true");
			}

			// Configure request
			((iAD)this).g(buf.f(), 8, "");
		}

        public override void b(int type, int status, bool[] pFields) {
            if (listener != null) {
                listener.b(type, status, pFields);
            }
        }

        /// <summary>
        /// Forwarded to the listener as CH with the same arguments.
        /// </summary>
        public override void Cb(int id, string s_id, string fid, long size, string cSize, string uid, string GroupID) {
            if( listener != null)
            {
                listener.CH(id, s_id, fid, size, cSize, uid, GroupID);
            }
        }
    }
}
