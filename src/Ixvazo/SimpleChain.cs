namespace Ixvazo
{
    using nsoftware.Sys.Internal.Public;

    /// <summary>
    /// Native layout of one simple certificate chain: its trust status and the pointers to its
    /// elements. The pointers refer to native memory that this struct does not own.
    /// </summary>
    internal unsafe struct SimpleChain
    {
        public int Size;
        public CERT_TRUST_STATUS TrustStatus;
        public int ElementCount;
        public void **Elements;
        public void *TrustListInfo;
        public int HasRevocationFreshnessTime;
        public int RevocationFreshnessTime;
    }
}
