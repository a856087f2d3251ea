namespace Ixvazo
{
    /// <summary>
    /// Also the base of IRangeReader.
    /// </summary>
    internal interface IKeyReader
    {
        void ReadKeyEntry(string p0, int p1, string p2);
    }
}
