/*
 * Stream read contract with position, length, close and a ByteStream2 opener.
 */
namespace Ixvazo
{
    internal interface IReadableStream
    {
        int Read(byte[] buffer, int offset, int count);
        long GetReadPosition();
        void Close();
        long GetReadLength();
        ByteStream2 OpenReadStream();
    }
}
