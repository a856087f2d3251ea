namespace Ixvazo
{
    /// <summary>
    /// Log sink. WriteLogRecord takes (int, long, int) and differs from the buffer-shaped members.
    /// </summary>
    internal interface ILogWriter
    {
        void WriteLogEntry(string p0, int p1, string p2);
        void WriteLogCode(int p0);
        void WriteLogText(int p0, string p1);
        void WriteLogName(string p0);
        void WriteLogLabel(int p0, string p1);
        void WriteLogBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteLogTitle(string p0);
        void WriteLogLevel(int p0);
        void WriteLogRecord(int p0, long p1, int p2);
    }
}
