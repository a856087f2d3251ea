namespace Ixvazo
{
    /// <summary>
    /// Text form only.
    /// </summary>
    internal interface ISizeReader
    {
        void ReadSizeText(int p0, string p1);
    }
}
