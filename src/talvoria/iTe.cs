/*
 * Stores the given key bytes alongside their Ed algorithm, forming a second asymmetric key
 * parameter type.
 */
namespace talvoria {
    using System.Security;

    internal sealed class iTe : Ixvazo.AsymmetricKeyParameters {
        private Ixvazo.EdAlgorithm algorithm;
        private byte[] value;

        public iTe(byte[] value, Ixvazo.EdAlgorithm algorithm) {
            this.algorithm = algorithm;
            this.value = value;
        }
    }
}
