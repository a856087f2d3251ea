namespace Ixvazo
{
    /// <summary>
    /// Account sink. FlushAccount takes no arguments, so any pending state lives in the
    /// implementation.
    /// </summary>
    internal interface IAccountWriter
    {
        void WriteAccountCode(int p0, string p1);
        /// <summary>
        /// Eight arguments with ints at positions 0, 2 and 7.
        /// </summary>
        void WriteAccountRecord(int p0, string p1, int p2, string p3, string p4, string p5, string p6, int p7);
        void WriteAccountPair(string p0, string p1);
        void WriteAccountEntry(string p0, string p1, string p2);
        void WriteAccountLabel(string p0, string p1, string p2);
        void WriteAccountDetail(string p0, string p1, string p2, string p3);
        void WriteAccountName(string p0);
        void FlushAccount();
        void WriteAccountField(string p0, string p1, int p2, string p3);
        void WriteAccountNote(string p0, string p1, int p2, string p3);
        void WriteAccountTag(string p0, string p1, string p2);
        void WriteAccountTitle(string p0, string p1, string p2, string p3);
    }
}
