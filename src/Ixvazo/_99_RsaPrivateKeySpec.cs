namespace Ixvazo {
    /// <summary>
    /// Holds only the modulus and exponent, with no CRT components.
    /// </summary>
    internal class RsaPrivateKeySpec : AsymmetricKeyParameters {
        private BigNumber modulus;
        private BigNumber publicExponent;

        public RsaPrivateKeySpec(BigNumber modulus, BigNumber publicExponent) {
            this.modulus = modulus;
            this.publicExponent = publicExponent;
        }

        public BigNumber Modulus() => modulus;

        public BigNumber PublicExponent() => publicExponent;
    }
    /// <summary>
    /// Adds the private exponent, both primes, both CRT exponents and the coefficient.
    /// </summary>
    internal sealed class RsaCrtPrivateKeySpec : RsaPrivateKeySpec {
        private BigNumber privateExponent;
        private BigNumber prime1;
        private BigNumber prime2;
        private BigNumber exponent1;
        private BigNumber exponent2;
        private BigNumber coefficient;

        public RsaCrtPrivateKeySpec(BigNumber modulus, BigNumber privateExponent, BigNumber publicExponent, BigNumber prime1, BigNumber prime2, BigNumber exponent1, BigNumber exponent2, BigNumber coefficient) : base(modulus, publicExponent) {
            this.privateExponent = privateExponent;
            this.prime1 = prime1;
            this.prime2 = prime2;
            this.exponent1 = exponent1;
            this.exponent2 = exponent2;
            this.coefficient = coefficient;
        }

        public BigNumber PrivateExponent() => privateExponent;

        public BigNumber Prime1() => prime1;

        public BigNumber Prime2() => prime2;

        /// <summary>
        /// Hides the base accessor and returns exponent1. The base public exponent is reached only
        /// through a cast to RsaPrivateKeySpec.
        /// </summary>
        public new BigNumber PublicExponent() => exponent1;

        public BigNumber Exponent2() => exponent2;

        public BigNumber Coefficient() => coefficient;
    }
}
