namespace Ixvazo
{
    /// <summary>
    /// Stream operations, including both DisposeStream and Close.
    /// </summary>
    internal interface IStreamOperations
    {
        void SeekStream(int p0);
        void SetAutoFlush(bool p0);
        void SetStreamOptions(ZipEntry p0);
        void RewindStream();
        void SetStreamBlocking(bool p0);
        void WriteStreamData(byte[] p0, int p1, int p2);
        void SkipStream(int p0);
        void DisposeStream();
        void Close();
        void SetStreamLabel(string p0);
        void SetStreamLength(long p0);
    }
}
