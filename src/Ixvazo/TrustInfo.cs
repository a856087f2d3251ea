/*
 * Sequential record with a size, an embedded CERT_TRUST_STATUS, flags and raw pointers, including
 * a double pointer to SimpleChain.
 */
namespace Ixvazo
{
    using System;
    using System.Drawing;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct TrustInfo
    {
        public int Size;
        public CERT_TRUST_STATUS TrustStatus;
        public int Flags;
        public unsafe SimpleChain **Chains;
        public unsafe void *Extra;
    }
}
