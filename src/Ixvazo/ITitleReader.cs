namespace Ixvazo
{
    /// <summary>
    /// Same shape as INameReader.
    /// </summary>
    internal interface ITitleReader
    {
        void ReadTitleCode(int p0, string p1);
        void ReadTitleEntry(string p0, string p1, int p2);
        void ReadTitlePair(string p0, string p1);
    }
}
