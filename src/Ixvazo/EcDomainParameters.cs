/*
 * Bundles a curve, generator point, order and cofactor for elliptic-curve keys. Nulls are rejected
 * with NullReferenceException and a non-positive order or cofactor with ArgumentException. Checks
 * run in parameter order, so a null curve is reported first. Accepted values are stored and
 * returned unchanged.
 */
namespace Ixvazo {
    using System;

    internal sealed class EcDomainParameters {
        private EcCurve curve;
        private EcPoint generator;
        private BigIntegerValue order;
        private int cofactor;

        public EcDomainParameters(EcCurve curve, EcPoint generator, BigIntegerValue order, int cofactor) {
            if (curve == null)
                throw new NullReferenceException("Curve is null");
            if (generator == null)
                throw new NullReferenceException("G is null");
            if (order == null)
                throw new NullReferenceException("N is null");
            if (order.Signum() != 1)
                throw new ArgumentException("N is not positive");
            if (cofactor <= 0)
                throw new ArgumentException("H is not positive");

            this.curve = curve;
            this.generator = generator;
            this.order = order;
            this.cofactor = cofactor;
        }

        public EcCurve Curve() => curve;

        public EcPoint Generator() => generator;

        public BigIntegerValue Order() => order;

        public int Cofactor() => cofactor;
    }
}
