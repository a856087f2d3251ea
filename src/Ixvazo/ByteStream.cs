/*
 * Wraps a byte array, or part of one, in a MemoryStream for the ByteStream2 base.
 */
using System.IO;

namespace Ixvazo
{
    internal sealed class ByteStream : ByteStream2
    {
        internal ByteStream(byte[] data): base(new MemoryStream(data))
        {}
            
        internal ByteStream(byte[] data, int offset, int count): base (new MemoryStream(data, offset, count))
        {}
    }
}
