/*
 * An iGf subclass with no added members, used as KeyTransRecipientInfo's EncryptedKey field.
 */
namespace talvoria
{
    using aktb;

    internal sealed class EncryptedKey : iGf
    {
        public EncryptedKey()
        {
        }
    }
}
