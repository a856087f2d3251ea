namespace Ixvazo
{
    /// <summary>
    /// Same shape as ITitleReader.
    /// </summary>
    internal interface INameReader
    {
        void ReadNameCode(int p0, string p1);
        void ReadNameEntry(string p0, string p1, int p2);
        void ReadNamePair(string p0, string p1);
    }
}
