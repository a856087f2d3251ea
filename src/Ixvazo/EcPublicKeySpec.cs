/*
 * Pairs an elliptic-curve public point with its domain parameters. A null point or null parameters
 * throw NullReferenceException before anything is stored.
 */
namespace Ixvazo {
    using System;

    internal sealed class EcPublicKeySpec : AsymmetricKeyParameters {
        private EcPoint point;
        private EcDomainParameters parameters;

        public EcPublicKeySpec(EcPoint point, EcDomainParameters parameters) {
            if (point == null)
                throw new NullReferenceException("W is null");
            if (parameters == null)
                throw new NullReferenceException("Params is null");
            // The shared EcPoint.Infinity instance is refused with ArgumentException, so a stored
            // point always has non-null coordinates.
            if (point.Equals(EcPoint.Infinity))
                throw new ArgumentException("W is ECPoint.POINT_INFINITY");

            this.point = point;
            this.parameters = parameters;
        }

        public EcPoint Point() => point;

        public EcDomainParameters DomainParameters() => parameters;
    }
}
