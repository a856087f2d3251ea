namespace Ixvazo
{
    /// <summary>
    /// Callback contract. Several members share type signatures, so a call routed to the wrong
    /// member is not caught by the compiler.
    /// </summary>
    internal interface IRecordReader
    {
        void ReadRecord(string p0, bool p1, long p2, string p3);
        void ReadCode(int p0);
        void ReadText(int p0, string p1);
        void ReadPair(int p0, string p1, string p2);
        void ReadRange(int p0, long p1, long p2, int p3);
        void ReadBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void ReadName(string p0);
        void ReadFlag(int p0);
        /// <summary>
        /// Same shape as the buffer members of other sinks (int, long, int, byte[]), so
        /// implementations can forward between them.
        /// </summary>
        void ReadBuffer(int p0, long p1, int p2, byte[] p3);
    }
}
