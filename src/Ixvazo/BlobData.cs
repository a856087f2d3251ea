/*
 * Mixes an int size, raw sbyte and char pointers, two more ints and an embedded CRYPT_BLOB in one
 * sequential value.
 */
namespace Ixvazo
{
    using System.Drawing;
    using System.Security;
    using nsoftware.Sys.Internal.Public;
    
    internal struct BlobData
    {
        public int Size;
        public unsafe sbyte *Bytes;
        public unsafe char *Text;
        public int Offset;
        public int Length;
        public CRYPT_BLOB Blob;
    }
}
