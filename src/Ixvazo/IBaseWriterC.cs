namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter. The segment member ends in a long, an int, a byte[] and a bool[].
    /// </summary>
    internal interface IBaseWriterC : IBaseWriter
    {
        void WriteBaseCodeC(int p0, string p1);
        void WriteBaseEntryC(string p0, int p1, string p2);
        void WriteBaseHeaderC(string p0, string p1, bool p2, long p3, string p4, bool p5);
        void WriteBaseValueC(int p0, string p1);
        void WriteBasePairC(int p0, string p1, string p2);
        void WriteBaseDetailC(int p0, string p1, string p2, string p3);
        void WriteBaseLabelC(int p0, string p1, string p2);
        void WriteBaseSegmentC(int p0, string p1, string p2, long p3, int p4, byte[] p5, bool[] p6);
    }
}
