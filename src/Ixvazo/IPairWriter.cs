namespace Ixvazo
{
    /// <summary>
    /// Code and (long, int) value members.
    /// </summary>
    internal interface IPairWriter
    {
        void WritePairCode(int p0, string p1);
        void WritePairValue(long p0, int p1);
    }
}
