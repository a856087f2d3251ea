namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2, with the same member set as the mailbox and event writers.
    /// </summary>
    internal interface IDirectoryWriter : IBaseWriter2
    {
        void WriteDirectoryCode(int p0, string p1);
        void WriteDirectoryText(int p0, string p1);
        void WriteDirectoryFlag(int p0);
        void WriteDirectoryLabel(int p0, string p1);
        void WriteDirectoryPair(string p0, string p1);
        void WriteDirectoryEntry(string p0, string p1, string p2, string p3, string p4, bool p5);
        void WriteDirectoryCount(int p0);
        void WriteDirectoryBuffer(int p0, long p1, int p2, byte[] p3);
        void WriteDirectoryBytes(string p0, byte[] p1);
    }
}
