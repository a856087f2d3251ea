namespace Ixvazo {
    /// <summary>
    /// Holds a DSA private value x together with the domain parameters p, q and g.
    /// </summary>
    internal sealed class DsaPrivateKeySpec : AsymmetricKeyParameters {
        private BigNumber privateValue;

        private BigNumber prime;

        private BigNumber subprime;

        private BigNumber generator;

        public DsaPrivateKeySpec(BigNumber privateValue, BigNumber prime, BigNumber subprime, BigNumber generator) {
            this.privateValue = privateValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }

        public BigNumber PrivateValue() => privateValue;

        public BigNumber Prime() => prime;

        public BigNumber Subprime() => subprime;

        public BigNumber Generator() => generator;
    }
}
