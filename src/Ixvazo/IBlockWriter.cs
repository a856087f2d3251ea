namespace Ixvazo
{
    /// <summary>
    /// Declares WriteTokenCode, as IFullWriter and IRangeReader also do.
    /// </summary>
    internal interface IBlockWriter
    {
        void WriteTokenCode(int p0, string p1);
        void WriteBlockEntry(string p0, string p1, string p2, string p3);
        void WriteBlockBuffer(string p0, string p1, string p2, byte[] p3);
    }
}
