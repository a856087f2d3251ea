namespace Ixvazo
{
    /// <summary>
    /// Member shapes match IAccountWriter; CloseSession replaces FlushAccount.
    /// </summary>
    internal interface ISessionWriter
    {
        void WriteSessionCode(int p0, string p1);
        void WriteSessionRecord(int p0, string p1, int p2, string p3, string p4, string p5, string p6, int p7);
        void WriteSessionPair(string p0, string p1);
        void WriteSessionEntry(string p0, string p1, string p2);
        void WriteSessionLabel(string p0, string p1, string p2);
        void WriteSessionDetail(string p0, string p1, string p2, string p3);
        void WriteSessionName(string p0);
        void CloseSession();
        void WriteSessionField(string p0, string p1, int p2, string p3);
        void WriteSessionNote(string p0, string p1, int p2, string p3);
        void WriteSessionTag(string p0, string p1, string p2);
        void WriteSessionTitle(string p0, string p1, string p2, string p3);
    }
}
