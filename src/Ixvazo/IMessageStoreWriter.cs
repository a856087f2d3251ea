namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2. Several members take parallel arrays.
    /// </summary>
    internal interface IMessageStoreWriter : IBaseWriter2
    {
        void WriteStoredMessage(string p0, string p1, string p2, string p3, string p4, int p5, string p6, string[] p7, string p8, int p9);
        void WriteStoredCode(int p0, string p1);
        void WriteStoredDetail(int p0, string p1, string p2, string p3, string p4, string p5, int p6, string p7, long p8, string p9, bool[] p10);
        void WriteStoredList(int p0, string[] p1, string p2, string p3, string p4, string p5);
        void WriteStoredNumber(string p0, int p1);
        void WriteStoredBuffer(int p0, string p1, string p2, string p3, string p4, string p5, long p6, byte[] p7);
        /// <summary>
        /// Nine arguments, alternating bool[] and string[] arrays.
        /// </summary>
        void WriteStoredGroup(string p0, string p1, string p2, string p3, bool[] p4, string[] p5, bool[] p6, int[] p7, string[] p8);
        void WriteStoredBlock(int p0, byte[] p1, int p2, string p3);
    }
}
