/*
 * Buffer contract to reset, read part of a buffer, export a byte array and write one back.
 */
namespace Ixvazo
{
    internal interface IBufferStream
    {
        void ResetBuffer();
        int ReadBufferPart(byte[] buffer, int length, bool encoding);
        byte[] ToBufferArray();
        void WriteBufferArray(byte[] properties);
    }
}
