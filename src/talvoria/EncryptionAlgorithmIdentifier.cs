/*
 * An AlgorithmIdentifier subclass with no added members, used as EncryptedPrivateKeyInfo's
 * algorithm field.
 */
namespace talvoria
{
    internal sealed class EncryptionAlgorithmIdentifier : AlgorithmIdentifier
    {
        public EncryptionAlgorithmIdentifier()
        {
        }
    }
}
