namespace Ixvazo {
    /// <summary>
    /// Holds the modulus and public exponent of an RSA public key.
    /// </summary>
    internal sealed class RsaPublicKeySpec : AsymmetricKeyParameters {
        private BigNumber modulus;
        private BigNumber publicExponent;
        public RsaPublicKeySpec(BigNumber modulus, BigNumber publicExponent) {
            this.modulus = modulus;
            this.publicExponent = publicExponent;
        }
        public BigNumber Modulus() => modulus;

        public BigNumber PublicExponent() => publicExponent;
    }
}
