namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2. Its buffer member uses the shared (int, long, int, byte[]) shape.
    /// </summary>
    internal interface IMailboxWriter : IBaseWriter2
    {
        void WriteMailboxCode(int p0, string p1);
        void WriteMailboxText(int p0, string p1);
        void WriteMailboxFlag(int p0);
        void WriteMailboxLabel(int p0, string p1);
        void WriteMailboxPair(string p0, string p1);
        void WriteMailboxFlags(string p0, bool[] p1);
        void WriteMailboxHeader(string p0, string p1, string p2, string p3, string p4, bool p5);
        void WriteMailboxCount(int p0);
        void WriteMailboxBuffer(int p0, long p1, int p2, byte[] p3);
    }
}
