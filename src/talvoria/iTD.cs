namespace talvoria {
    using System;
    using System.Security;

    internal sealed class iTD : iTN {
        public int Q;
        public byte[] r;
        public byte[] q;
        public string P;

        public iTD() {
        }

        public iTD(int algorithm, byte[] publicData, byte[] privateData, string publicDataType, string keyPassword) {
            this.Q = algorithm;
            this.r = publicData;
            this.q = privateData;
            this.P = publicDataType;
            this.c(keyPassword);
        }

        /// <summary>
        /// Size is the byte length of the public data, preferring the public key object over the
        /// private one.
        /// </summary>
        public override int tV() {
            if (base.P != null) {
                return ((iTj)(object)base.P).c();
            }
            if (this.D != null) {
                return ((iTY)(object)this.D).f();
            }
            return 0;
        }

        public void c(string keyPassword) {
            if ((this.q == null) && (this.r == null)) {
                throw new RBi("EdDsa key data contained no public or private values.");
            }
            // The key type is set before validation, so u is 4 even if construction then throws.
            this.u = 4;
            // Built outside the try, so an unknown algorithm code surfaces as "Invalid EdDSA
            // algorithm" rather than the generic message.
            iTO algorithm = new iTO(this.Q);
            try {
                if (this.r != null) {
                    base.P = new iTj(this.r, algorithm);
                }
                if (this.q != null) {
                    this.D = new iTY(this.q, this.r, this.P, algorithm);
                }
            }
            catch (Exception) {
                throw new RBi(280, "Could not validate EdDSA key data.");
            }
        }

        /// <summary>
        /// Only codes 3 and 4 have an OID; 5 and 6 pass validation in iTO but give an empty string
        /// here.
        /// </summary>
        public static string f(int algorithm) {
            if (algorithm == 3) {
                return "1.3.101.112";
            }
            if (algorithm == 4) {
                return "1.3.101.113";
            }
            return "";
        }
    }
}
