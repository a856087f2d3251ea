namespace Ixvazo
{
    /// <summary>
    /// Same shape as IDateReader.
    /// </summary>
    internal interface IPositionReader
    {
        void ReadPositionText(int p0, string p1);
        void ReadPositionValue(long p0, int p1);
    }
}
