/*
 * Keeps a raw byte array together with its Ed algorithm as a type of asymmetric key parameters.
 */
namespace talvoria {
    using System.Security;

    internal sealed class iTU : Ixvazo.AsymmetricKeyParameters {
        private Ixvazo.EdAlgorithm algorithm;
        private byte[] value;

        public iTU(byte[] value, Ixvazo.EdAlgorithm algorithm) {
            this.algorithm = algorithm;
            this.value = value;
        }
    }
}
