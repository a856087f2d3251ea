namespace Ixvazo
{
    /// <summary>
    /// ReadBufferPart returns an int.
    /// </summary>
    internal interface IBufferStream
    {
        void ResetBuffer();
        int ReadBufferPart(byte[] p0, int p1, bool p2);
        byte[] ToBufferArray();
        void WriteBufferArray(byte[] p0);
    }
}
