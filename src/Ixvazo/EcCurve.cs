/*
 * Describes an elliptic curve by its field, two coefficients and an optional seed, checking inputs
 * at construction. A null field or coefficient throws NullReferenceException. For a PrimeField
 * each coefficient must lie from 0 up to one below the characteristic, while other field types get
 * no range check. Equality covers all four parts, and the seed passes through StringHelper.Copy
 * both when stored and when returned.
 */
namespace Ixvazo {
    using System;
    using System.Linq;

    internal sealed class EcCurve {
        private ICounter2 field;
        private BigIntegerValue coefficientA;
        private BigIntegerValue coefficientB;
        private byte[] seed;

        public EcCurve(ICounter2 field, BigIntegerValue coefficientA, BigIntegerValue coefficientB, byte[] seed) {
            if (field == null)
                throw new NullReferenceException("field is null");
            if (coefficientA == null)
                throw new NullReferenceException("first coefficient is null");
            if (coefficientB == null)
                throw new NullReferenceException("second coefficient is null");

            ValidateCoefficient(field, coefficientA, "first coefficient");
            ValidateCoefficient(field, coefficientB, "second coefficient");

            this.field = field;
            this.coefficientA = coefficientA;
            this.coefficientB = coefficientB;
            // A null seed stays null. Seed() then returns null, and Equals treats it as different
            // from any non-null seed.
            if (seed != null)
                this.seed = StringHelper.Copy(seed);
        }

        public ICounter2 Field() => field;

        public BigIntegerValue CoefficientA() => coefficientA;

        public BigIntegerValue CoefficientB() => coefficientB;

        public byte[] Seed() => (seed != null) ? StringHelper.Copy(seed) : null;

        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (object.ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;

            EcCurve other = (EcCurve)obj;
            // Seeds are compared by content, so separately copied equal seeds compare equal.
            return field.Equals(other.field) && coefficientA.Equals(other.coefficientA) && coefficientB.Equals(other.coefficientB) && ((seed == null) ? other.seed == null : (other.seed != null && seed.SequenceEqual(other.seed)));
        }

        /// <summary>
        /// A seed adds only its length, which agrees with the content comparison in Equals because
        /// equal seeds have equal lengths. A null seed adds 0.
        /// </summary>
        public override int GetHashCode() => (field.GetHashCode() << 6) + (coefficientA.GetHashCode() << 4) + (coefficientB.GetHashCode() << 2) + ((seed == null) ? 0 : seed.Length);

        /// <summary>
        /// The size test needs CompareTo to return exactly 1. With characteristic 23, a coefficient
        /// of 22 passes, 23 fails as too large, and -1 fails as negative.
        /// </summary>
        private static void ValidateCoefficient(ICounter2 field, BigIntegerValue coefficient, string name) {
            if (field is PrimeField) {
                if (((PrimeField)field).Characteristic().CompareTo(coefficient) != 1)
                    throw new ArgumentException(name + " is too large");
                else if (coefficient.Signum() < 0)
                    throw new ArgumentException(name + " is negative");
            }
        }
    }
}
