namespace Ixvazo
{
    /// <summary>
    /// Minimal setter pair. Implementers must accept both the text and the numeric form.
    /// </summary>
    internal interface IValueSetter
    {
        void SetText(int p0, string p1);
        void SetNumber(long p0, int p1);
    }
}
