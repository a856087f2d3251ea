namespace Ixvazo
{
    /// <summary>
    /// Text and (long, int) value forms.
    /// </summary>
    internal interface IDateReader
    {
        void ReadDateText(int p0, string p1);
        void ReadDateValue(long p0, int p1);
    }
}
