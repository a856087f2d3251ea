namespace Ixvazo
{
    /// <summary>
    /// Document write sink with four members; all positional.
    /// </summary>
    internal interface IDocumentWriter
    {
        void WriteDocumentCode(int p0, string p1);
        void WriteDocumentEntry(string p0, int p1, bool p2, bool p3, string p4);
        void WriteDocumentBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteDocumentName(string p0);
    }
}
