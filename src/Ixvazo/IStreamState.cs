namespace Ixvazo
{
    /// <summary>
    /// Stream state contract; the two bool queries are called without any setup arguments.
    /// </summary>
    internal interface IStreamState
    {
        void SetStreamFlag(bool p0);
        void WriteStreamBuffer(byte[] p0, int p1, int p2);
        void SetStreamMode(int p0);
        void ResetStream();
        void CloseStream();
        void SetStreamName(string p0);
        bool HasStreamName(string p0);
        void FlushStream();
        bool IsStreamOpen();
    }
}
