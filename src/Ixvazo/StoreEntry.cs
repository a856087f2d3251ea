/*
 * Interop record whose six string fields marshal as pointers to null-terminated UTF-16 strings,
 * mixed with two uints and a Guid; field order fixes the native layout, so reordering changes what
 * native code sees.
 */
namespace Ixvazo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct StoreEntry
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Subject;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Issuer;
        public uint Version;
        public Guid Identifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FriendlyName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Thumbprint;
        public uint KeyUsage;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProviderName;
    }
}
