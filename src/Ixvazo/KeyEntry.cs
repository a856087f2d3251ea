/*
 * One bundle key, encrypted or plain, with its linking attributes.
 */
namespace Ixvazo
{
	internal sealed class KeyEntry
	{
		internal string LocalKeyId = "";

		internal string FriendlyName = "";

		internal ShroudedKeyBag EncryptedKey;

		internal KeyBag PlainKey;
	}
}
