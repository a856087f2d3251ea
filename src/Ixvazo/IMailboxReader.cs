namespace Ixvazo
{
    /// <summary>
    /// Extends IPayloadEncoder. Many members take parallel arrays and long positional lists.
    /// </summary>
    internal interface IMailboxReader : IPayloadEncoder
    {
        void ReadMailboxEntry(string p0, string p1, string p2, int p3, int[] p4, bool[] p5, int[] p6, string[] p7);
        void ReadMailboxGroup(string p0, string p1, string p2, string p3, string p4, bool[] p5, string[] p6, bool[] p7, int[] p8, string[] p9);
        void ReadMailboxCode(string p0, int p1, string p2);
        void ReadMailboxFlags(string p0, int p1, bool[] p2);
        void ReadMailboxText(string p0, int p1, string p2);
        void ReadMailboxLabel(string p0, int p1, string p2);
        /// <summary>
        /// Twelve arguments, mostly strings, ending in a long, a string and a bool[].
        /// </summary>
        void ReadMailboxRecord(string p0, int p1, string p2, string p3, string p4, string p5, string p6, int p7, string p8, long p9, string p10, bool[] p11);
        void ReadMailboxBlock(string p0, int p1, byte[] p2, int p3, string p4);
        void ReadMailboxName(string p0);
        void ReadMailboxList(string p0, int p1, string[] p2, string p3, string p4, string p5, string p6);
        void ReadMailboxData(string p0, int p1, string p2, string p3, string p4, string p5, string p6, long p7, byte[] p8);
        void ReadMailboxNumber(string p0, string p1, int p2);
        /// <summary>
        /// Eleven arguments with a single string array at position 8.
        /// </summary>
        void ReadMailboxFull(string p0, string p1, string p2, string p3, string p4, string p5, int p6, string p7, string[] p8, string p9, int p10);
    }
}
