namespace Ixvazo
{
    /// <summary>
    /// Token sink; the list member takes a string array and a bool array.
    /// </summary>
    internal interface ITokenWriter
    {
        void WriteTokenData(string p0, string p1, string p2, byte[] p3);
        void WriteTokenEntry(string p0, string p1, string p2, string p3);
        void WriteTokenList(string p0, string[] p1, string p2, bool[] p3);
        void WriteTokenPair(string p0, string p1);
        void WriteTokenCode(int p0, string p1);
    }
}
