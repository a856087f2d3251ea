namespace talvoria {
    using System.Security;

    internal sealed class iTU : isz {
        private iTO algorithm;
        private byte[] value;

        /// <summary>
        /// Holds the raw key bytes together with their algorithm; the array is stored as is, not
        /// copied.
        /// </summary>
        public iTU(byte[] value, iTO algorithm) {
            this.algorithm = algorithm;
            this.value = value;
        }
    }
}
