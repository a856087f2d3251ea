namespace talvoria {
    using System.Security;

    internal sealed class iTe : isz {
        private iTO algorithm;
        private byte[] value;

        /// <summary>
        /// Holds the raw key bytes together with their algorithm; the array is stored as is, not
        /// copied.
        /// </summary>
        public iTe(byte[] value, iTO algorithm) {
            this.algorithm = algorithm;
            this.value = value;
        }
    }
}
