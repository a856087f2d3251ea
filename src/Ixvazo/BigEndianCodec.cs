/*
 * The default codec that ByteBuffer4.CreateCodec returns; it passes every fixed-width write and
 * read straight to StringHelper routines.
 */
using Ixvazo;

namespace Ixvazo
{
internal sealed class BigEndianCodec : ByteOrderCodec
{
    public override void Write(long value, byte[] buffer, int offset, int length)
    {
        StringHelper.PutBytes(value, buffer, offset, length);
    }

    public override long Read(byte[] buffer, int offset, int length)
    {
        return StringHelper.ke(buffer, offset, length);
    }
}
}
