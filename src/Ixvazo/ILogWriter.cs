namespace Ixvazo
{
    /// <summary>
    /// Log writer for connection events with status, direction codes, error text, responses,
    /// messages, a byte block with an accept array the implementation can set, and
    /// long-plus-percent records.
    /// </summary>
    internal interface ILogWriter
    {
        void WriteLogEntry(string connectionEvent, int statusCode, string description);
        void WriteLogCode(int direction);
        void WriteLogText(int errorCode, string description);
        void WriteLogName(string response);
        void WriteLogLabel(int direction, string message);
        void WriteLogBlock(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void WriteLogTitle(string message);
        void WriteLogLevel(int direction);
        void WriteLogRecord(int direction, long bytesTransferred, int percentDone);
    }
}
