/*
 * Wraps the prime characteristic of a prime field. Null is rejected with NullReferenceException,
 * and zero or negative values with ArgumentException. EcCurve uses Characteristic to range-check
 * coefficients, and equality and hashing follow the prime alone.
 */
namespace Ixvazo {
    using System;

    internal sealed class PrimeField : ICounter2 {
        private BigIntegerValue prime;

        public PrimeField(BigIntegerValue prime) {
            if (prime == null)
                throw new NullReferenceException("P is null");
            if (prime.Signum() != 1)
                throw new ArgumentException("P is not positive");

            this.prime = prime;
        }

        public int BitLength() => prime.BitLength();

        public BigIntegerValue Characteristic() => prime;

        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (object.ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;

            return prime.Equals(((PrimeField)obj).prime);
        }

        public override int GetHashCode() => prime.GetHashCode();
    }
}
