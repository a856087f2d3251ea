/*
 * Holds an RSA modulus and public exponent, which RsaKeyFactory reads to build a public key. No
 * value is checked, so nulls pass through.
 */
namespace Ixvazo {
    internal sealed class RsaPublicKeySpec : AsymmetricKeyParameters {
        private BigIntegerValue modulus;
        private BigIntegerValue publicExponent;
        public RsaPublicKeySpec(BigIntegerValue modulus, BigIntegerValue publicExponent) {
            this.modulus = modulus;
            this.publicExponent = publicExponent;
        }
        public BigIntegerValue Modulus() => modulus;

        public BigIntegerValue PublicExponent() => publicExponent;
    }
}
