/*
 * Write side of a stream; Close, GetReadLength and GetReadPosition match IReadableStream's, so a
 * class implementing both needs one method each.
 */
namespace Ixvazo
{
    internal interface IWritableStream
    {
        void Write(byte[] data, int offset, int count);
        void Close();
        long GetReadLength();
        void SetWriteLength(long value);
        ByteStream2 OpenWriteStream();
        int ReadWriteCode();
        long GetReadPosition();
        void Flush();
    }
}
