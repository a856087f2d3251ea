namespace Ixvazo
{
    /// <summary>
    /// Extends IKeyReader and declares its own WriteTokenCode.
    /// </summary>
    internal interface IRangeReader : IKeyReader
    {
        void WriteTokenCode(int p0, string p1);
        void ReadRangeName(string p0);
        void ReadRangeFlags(long p0, int p1, int p2, bool[] p3);
    }
}
