namespace talvoria {
    internal sealed class iTY : isC, isH {
        private byte[] publicData;
        private byte[] privateData;
        private string publicDataType;
        private iTO algorithm;

        /// <summary>
        /// The first argument is the public data and the second is the private data; iTD passes
        /// them in that order.
        /// </summary>
        public iTY(byte[] x, byte[] d, string publicDataType, iTO algorithm) {
            this.algorithm = algorithm;
            this.publicData = x;
            this.privateData = d;
            this.publicDataType = publicDataType;
        }

        /// <summary>
        /// Size is the length of the public data, 0 when it is absent.
        /// </summary>
        public int f() {
            if (this.publicData != null) {
                return this.publicData.Length;
            }
            return 0;
        }

        public byte[] Fy() {
            iDO privateKeyInfo = new iDO();
            privateKeyInfo.W = iTD.f(this.algorithm.D());
            privateKeyInfo.L = this.publicData;
            privateKeyInfo.b = this.privateData;
            return privateKeyInfo.v();
        }

        public byte[] c() {
            return this.publicData;
        }

        public iTO o() {
            return this.algorithm;
        }

        public string R() {
            return this.publicDataType;
        }

        public string M() {
            return "EdDSA";
        }

        public string p() {
            return "";
        }
    }
}
