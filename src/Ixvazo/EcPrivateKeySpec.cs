/*
 * Pairs an elliptic-curve private value with its domain parameters. Both must be non-null, and a
 * null throws NullReferenceException before anything is stored.
 */
namespace Ixvazo {
    using System;

    internal sealed class EcPrivateKeySpec : AsymmetricKeyParameters {
        private BigIntegerValue privateValue;
        private EcDomainParameters parameters;

        public EcPrivateKeySpec(BigIntegerValue privateValue, EcDomainParameters parameters) {
            if (privateValue == null)
                throw new NullReferenceException("S is null");
            if (parameters == null)
                throw new NullReferenceException("Params is null");

            this.privateValue = privateValue;
            this.parameters = parameters;
        }

        public BigIntegerValue PrivateValue() => privateValue;

        public EcDomainParameters DomainParameters() => parameters;
    }
}
