/*
 * One entry of CertificateStore2, whose getters test these fields in a fixed order and use the
 * first one set.
 */
namespace Ixvazo {
    internal sealed class StoreEntry2 {
        public KeyContainer Key;
        public CertificateWrapper CertificateEntry;
        public Pkcs12Reader Pkcs12Entry;
        public Pkcs7Container CertificateChainEntry;
    /// <summary>
    /// css reads and writes CertificateChainEntry.
    /// </summary>
    public Pkcs7Container css { get { return CertificateChainEntry; } set { CertificateChainEntry = value; } }
        public Pkcs11Store SecretKeyEntry;
        public BcfksKeyStoreReader BcfksEntry;
        public byte[] RawBytes = SecurityProvider.EmptyBytes;
    }
}
