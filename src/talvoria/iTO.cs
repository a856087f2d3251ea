namespace talvoria {
    internal sealed class iTO {
        private int algorithm;

        /// <summary>
        /// Only algorithm codes 3 to 6 are accepted; anything else throws 280.
        /// </summary>
        public iTO(int algorithm) {
            if ((algorithm != 3) && (algorithm != 4) && (algorithm != 5) && (algorithm != 6)) {
                throw new RBi(280, "Invalid EdDSA algorithm.");
            }
            this.algorithm = algorithm;
        }

        public int D() {
            return this.algorithm;
        }
    }
}
