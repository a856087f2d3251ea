namespace Ixvazo
{
    /// <summary>
    /// Status code with text.
    /// </summary>
    internal interface IStatusWriter
    {
        void WriteStatus(int p0, string p1);
    }
}
