namespace Ixvazo
{
    /// <summary>
    /// Same shape as ILengthReader and IOffsetReader.
    /// </summary>
    internal interface INumberReader
    {
        void ReadNumberText(int p0, string p1);
        void ReadNumberValue(long p0, int p1);
    }
}
