/*
 * Holds a DSA public value together with its group prime, subprime and generator, which
 * DsaKeyFactory reads to build a public key. No argument is checked, so nulls are stored as given
 * and surface later.
 */
namespace Ixvazo {
    internal sealed class DsaPublicKeySpec : AsymmetricKeyParameters {
        private BigIntegerValue publicValue;
        private BigIntegerValue prime;
        private BigIntegerValue subprime;
        private BigIntegerValue generator;

        public DsaPublicKeySpec(BigIntegerValue publicValue, BigIntegerValue prime, BigIntegerValue subprime, BigIntegerValue generator) {
            this.publicValue = publicValue;
            this.prime = prime;
            this.subprime = subprime;
            this.generator = generator;
        }
        public BigIntegerValue PublicValue() => publicValue;

        public BigIntegerValue Prime() => prime;

        public BigIntegerValue Subprime() => subprime;

        public BigIntegerValue Generator() => generator;
    }
}
