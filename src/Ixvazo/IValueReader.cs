namespace Ixvazo
{
    /// <summary>
    /// Single text callback.
    /// </summary>
    internal interface IValueReader
    {
        void ReadValueText(int p0, string p1);
    }
}
