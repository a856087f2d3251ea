namespace Ixvazo
{
    /// <summary>
    /// Same shape as INumberReader.
    /// </summary>
    internal interface ILengthReader
    {
        void ReadLengthText(int p0, string p1);
        void ReadLengthValue(long p0, int p1);
    }
}
