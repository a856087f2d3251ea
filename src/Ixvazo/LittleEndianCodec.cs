/*
 * LittleEndianBuffer returns this codec from its CreateCodec override, which the base constructor
 * calls, so all that buffer's integer reads and writes use StringHelper's little-endian routines.
 */
using Ixvazo;

namespace Ixvazo
{
internal sealed class LittleEndianCodec : ByteOrderCodec
{
    public override void Write(long value, byte[] buffer, int offset, int length)
    {
        StringHelper.WriteLittleEndian(value, buffer, offset, length);
    }

    public override long Read(byte[] buffer, int offset, int length)
    {
        return StringHelper.ReadLongLittleEndian(buffer, offset, length);
    }
}
}
