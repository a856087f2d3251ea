namespace Ixvazo
{
    /// <summary>
    /// Same shape as INumberReader.
    /// </summary>
    internal interface IOffsetReader
    {
        void ReadOffsetText(int p0, string p1);
        void ReadOffsetValue(long p0, int p1);
    }
}
