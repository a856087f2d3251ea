namespace Ixvazo
{
    /// <summary>
    /// Writes a slice of the array; the two ints bound it.
    /// </summary>
    internal interface IChunkSink
    {
        void WriteChunk(byte[] p0, int p1, int p2);
    }
}
