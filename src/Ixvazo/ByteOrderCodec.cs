/*
 * Lets ByteBuffer4 read and write integers of 2, 3, 4 or 8 bytes through a swappable codec.
 */
namespace Ixvazo
{
internal abstract class ByteOrderCodec
{
    public abstract void Write(long value, byte[] buffer, int offset, int length);
    public abstract long Read(byte[] buffer, int offset, int length);
}
}
