namespace Ixvazo
{
    /// <summary>
    /// String-list sink. ReadEntries receives parallel arrays, so implementers should expect both
    /// arrays together.
    /// </summary>
    internal interface IStringListReader
    {
        void ReadFlags(int p0, bool[] p1);
        void ReadCount(int p0);
        void ReadEntry(string p0, int p1, int p2, string p3, bool[] p4);
        void ReadEntries(string[] p0, bool[] p1);
        void ReadSpan(byte[] p0, string p1, long p2, int p3);
    }
}
