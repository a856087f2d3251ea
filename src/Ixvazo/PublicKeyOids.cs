/*
 * Dotted object identifiers for RSA encryption, DSA and EC public keys, held as string constants.
 */
namespace Ixvazo {
    internal sealed class PublicKeyOids {
        internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
        internal const string DsaOid = "1.2.840.10040.4.1";
        internal const string EcPublicKeyOid = "1.2.840.10045.2.1";
    }
}
