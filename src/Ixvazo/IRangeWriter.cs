namespace Ixvazo
{
    /// <summary>
    /// Range sink; the flags member passes a bool[].
    /// </summary>
    internal interface IRangeWriter
    {
        void WriteRangeCode(int p0, string p1);
        void WriteRangeFlag(string p0, bool p1);
        void WriteRangeName(string p0);
        void WriteRangeFlags(long p0, int p1, int p2, bool[] p3);
    }
}
