namespace Ixvazo {
    /// <summary>
    /// Holds a DSA public value y together with the domain parameters p, q and g.
    /// </summary>
    internal sealed class DsaPublicKeySpec : AsymmetricKeyParameters {
        private BigNumber publicValue;
        private BigNumber prime;
        private BigNumber subprime;
        private BigNumber generator;

        public DsaPublicKeySpec(BigNumber publicValue, BigNumber prime, BigNumber subprime, BigNumber generator) {
            this.publicValue = publicValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }
        public BigNumber PublicValue() => publicValue;

        public BigNumber Prime() => prime;

        public BigNumber Subprime() => subprime;

        public BigNumber Generator() => generator;
    }
}
