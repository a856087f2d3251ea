namespace Ixvazo
{
    /// <summary>
    /// Extends IBlockWriter, so it inherits WriteTokenCode.
    /// </summary>
    internal interface IHeaderWriter : IBlockWriter
    {
        void WriteHeaderFlags(string p0, string p1, bool p2, bool p3, bool p4);
    }
}
