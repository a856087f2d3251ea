/*
 * Holds RSA private key inputs. The base class keeps a modulus and public exponent, and
 * RsaCrtPrivateKeySpec adds the private exponent, two primes, two exponents and a coefficient.
 * Nothing is validated, so nulls are stored as given.
 */
namespace Ixvazo {
    internal class RsaPrivateKeySpec : AsymmetricKeyParameters {
        private BigIntegerValue modulus;
        private BigIntegerValue publicExponent;

        public RsaPrivateKeySpec(BigIntegerValue modulus, BigIntegerValue publicExponent) {
            this.modulus = modulus;
            this.publicExponent = publicExponent;
        }

        public BigIntegerValue Modulus() => modulus;

        public BigIntegerValue PublicExponent() => publicExponent;
    }
    internal sealed class RsaCrtPrivateKeySpec : RsaPrivateKeySpec {
        private BigIntegerValue privateExponent;
        private BigIntegerValue prime1;
        private BigIntegerValue prime2;
        private BigIntegerValue exponent1;
        private BigIntegerValue exponent2;
        private BigIntegerValue coefficient;

        /// <summary>
        /// The parameter order is modulus, private exponent, public exponent, then prime1, prime2,
        /// exponent1, exponent2 and coefficient. Only the modulus and public exponent go to the
        /// base.
        /// </summary>
        public RsaCrtPrivateKeySpec(BigIntegerValue modulus, BigIntegerValue privateExponent, BigIntegerValue publicExponent, BigIntegerValue prime1, BigIntegerValue prime2, BigIntegerValue exponent1, BigIntegerValue exponent2, BigIntegerValue coefficient) : base(modulus, publicExponent) {
            this.privateExponent = privateExponent;
            this.prime1 = prime1;
            this.prime2 = prime2;
            this.exponent1 = exponent1;
            this.exponent2 = exponent2;
            this.coefficient = coefficient;
        }

        public BigIntegerValue PrivateExponent() => privateExponent;

        public BigIntegerValue Prime1() => prime1;

        public BigIntegerValue Prime2() => prime2;

        /// <summary>
        /// Hides the base member with new, so the result depends on the static type. Through an
        /// RsaCrtPrivateKeySpec reference this returns exponent1, while the same object seen as
        /// RsaPrivateKeySpec returns the public exponent. RsaKeyFactory uses both forms.
        /// </summary>
        public new BigIntegerValue PublicExponent() => exponent1;

        public BigIntegerValue Exponent2() => exponent2;

        public BigIntegerValue Coefficient() => coefficient;
    }
}
