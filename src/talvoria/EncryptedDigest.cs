/*
 * An iGf subclass with no added members, used as SignerInfo's EncryptedDigest field.
 */
namespace talvoria
{
    using aktb;

    internal sealed class EncryptedDigest : iGf
    {
        public EncryptedDigest()
        {
        }
    }
}
