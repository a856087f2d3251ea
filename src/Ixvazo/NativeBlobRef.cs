/*
 * A byte pointer with an int length, plus a separate pointer to a CRYPT_BLOB.
 */
namespace Ixvazo
{
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct NativeBlobRef
    {
        internal unsafe byte *Pointer;
        internal int Length;
        internal unsafe CRYPT_BLOB *BlobPointer;
    }
}
