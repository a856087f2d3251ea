namespace Ixvazo
{
    /// <summary>
    /// Hash sink made mostly of runs of strings. Argument position is the only contract, so
    /// reordering compiles silently.
    /// </summary>
    internal interface IHashWriter
    {
        void WriteHashEntry(string p0, string p1, string p2, bool p3, string p4);
        void WriteHashPair(string p0, string p1, string p2, string p3, string p4);
        void WriteHashNumber(string p0, string p1, string p2, string p3, int p4);
        void WriteHashCode(int p0, string p1);
        /// <summary>
        /// Nine arguments where ints sit at positions 1, 2 and 7.
        /// </summary>
        void WriteHashRecord(string p0, int p1, int p2, string p3, string p4, string p5, string p6, int p7, string p8);
        void WriteHashBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteHashName(string p0);
        void WriteHashValue(string p0, string p1);
        void WriteHashField(string p0, string p1, string p2, string p3);
    }
}
