/*
 * Minimal sink receiving a byte array slice marked by offset and length.
 */
namespace Ixvazo
{
    internal interface IChunkSink
    {
        void WriteChunk(byte[] data, int offset, int length);
    }
}
