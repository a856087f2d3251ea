/*
 * Holds a DSA private value together with its group prime, subprime and generator, which
 * DsaKeyFactory reads to build a private key. No argument is checked, so nulls are stored as given
 * and surface later.
 */
namespace Ixvazo {
    internal sealed class DsaPrivateKeySpec : AsymmetricKeyParameters {
        private BigIntegerValue privateValue;

        private BigIntegerValue prime;

        private BigIntegerValue subprime;

        private BigIntegerValue generator;

        public DsaPrivateKeySpec(BigIntegerValue privateValue, BigIntegerValue prime, BigIntegerValue subprime, BigIntegerValue generator) {
            this.privateValue = privateValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }

        public BigIntegerValue PrivateValue() => privateValue;

        public BigIntegerValue Prime() => prime;

        public BigIntegerValue Subprime() => subprime;

        public BigIntegerValue Generator() => generator;
    }
}
