/*
 * Holds one private key from a store, encrypted or plain, with its local key id and friendly name.
 */
namespace talvoria
{
    internal sealed class KeyEntry
    {
        internal iOw EncryptedKey;

        internal iON PlainKey;

        internal string LocalKeyId = "";

        internal string FriendlyName = "";
    }
}
