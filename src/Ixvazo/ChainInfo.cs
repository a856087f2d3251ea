/*
 * Sequential record of counters, flags and raw pointers, including CERT_CONTEXT pointers and uint
 * lengths; raw pointers keep nothing alive, so their targets must outlive every read of this
 * struct.
 */
namespace Ixvazo
{
    using System;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct ChainInfo
    {
        public uint ChainCount;
        public uint ChainFlags;
        public unsafe CERT_CONTEXT **ChainContexts;
        public unsafe void *Buffer;
        public uint Handle;
        public unsafe void **Elements;
        public uint ElementCount;
        public unsafe uint *Lengths;
        public int Depth;
        public int Status;
        public int ErrorCode;
        public uint PolicyFlags;
        public uint Reserved1;
        public uint Reserved2;
    }
}
