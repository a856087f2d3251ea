namespace talvoria {
    using System.Security;

    internal sealed class iTj : isB, isH {
        private byte[] keyData;
        private iTO algorithm;

        public iTj(byte[] value, iTO algorithm) {
            this.algorithm = algorithm;
            this.keyData = value;
        }

        public int c() {
            if (this.keyData != null) {
                return this.keyData.Length;
            }
            return 0;
        }

        /// <summary>
        /// Wraps the raw key with the algorithm OID from iTD.f, which is empty for codes 5 and 6.
        /// </summary>
        public byte[] Fy() {
            ieY publicKeyInfo = new ieY();
            publicKeyInfo.L = iTD.f(this.algorithm.D());
            publicKeyInfo.u = this.keyData;
            return publicKeyInfo.v();
        }

        public iTO f() {
            return this.algorithm;
        }

        public byte[] X() {
            return this.keyData;
        }

        public string w() {
            return "EdDSA";
        }

        public string n() {
            return "";
        }

        /// <summary>
        /// Equality compares the raw key bytes only, not the algorithm.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is iTj)) {
                return false;
            }
            iTj xkey = (iTj)obj;
            return RBV.w(this.X(), xkey.X());
        }

        /// <summary>
        /// The hash stays reference-based, so equal keys may hash differently.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
