namespace Ixvazo
{
    /// <summary>
    /// Span read sink with positional parameters.
    /// </summary>
    internal interface ISpanReader
    {
        void ReadSpanBlock(byte[] p0, string p1, long p2, int p3);
        void ReadSpanList(string[] p0, bool[] p1);
        void ReadSpanEntry(string p0, int p1, int p2, string p3, bool[] p4);
        void ReadSpanFlags(int p0, bool[] p1);
        void ReadSpanCode(int p0);
    }
}
