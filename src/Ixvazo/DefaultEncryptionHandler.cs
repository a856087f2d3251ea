/*
 * Provides a key-reader base whose methods do nothing: setters and ReadKeyEntry discard their
 * input, IsEncrypted returns false, recipient and key name are empty, and GetDefaultNamespace
 * returns the Triple DES name. EncryptedDataDecryptor calls these members and FinishWrite on it,
 * so subclasses override the ones they need.
 */
namespace Ixvazo
{
    internal class DefaultEncryptionHandler : TransformProcessor, IKeyReader
    {
        public DefaultEncryptionHandler(object errorSink, object externalData)
            : base(errorSink, externalData)
        {
        }

        public virtual void ReadKeyEntry(string id, int type, string mimeType)
        {
        }

        public virtual void SetDefaultNamespace(string value)
        {
        }

        public virtual string GetDefaultNamespace()
        {
            return TripleDesName;
        }

        public virtual void SetIsEncrypted(bool value)
        {
        }

        public virtual bool IsEncrypted()
        {
            return false;
        }

        public virtual void SetRecipient(string value)
        {
        }

        public virtual string GetRecipient()
        {
            return "";
        }

        public virtual void SetKeyName(string value)
        {
        }

        public virtual string GetKeyName()
        {
            return "";
        }
    }
}
