namespace Ixvazo
{
    /// <summary>
    /// Document read sink. ReadDocumentSegment and ReadDocumentSegment2 are distinct members with
    /// different signatures, so renaming one does not affect the other.
    /// </summary>
    internal interface IDocumentReader
    {
        void ReadDocumentCode(int p0, string p1);
        void ReadDocumentEntry(string p0, int p1, string p2);
        void ReadDocumentValue(int p0, string p1);
        void ReadDocumentLabel(int p0, string p1);
        void ReadDocumentPair(int p0, string p1, string p2);
        void ReadDocumentName(string p0);
        void ReadDocumentBytes(string p0, byte[] p1);
        void ReadDocumentKey(string p0);
        void ReadDocumentTag(string p0);
        void ReadDocumentBlock(string p0, string p1, byte[] p2, bool[] p3);
        void ReadDocumentTitle(string p0);
        void ReadDocumentSegment(string p0, string p1, byte[] p2, bool[] p3);
        void ReadDocumentData(string p0, string p1, byte[] p2);
        void ReadDocumentList(string[] p0);
        void ReadDocumentGroup(string p0, string p1, string p2, string[] p3, bool p4);
        /// <summary>
        /// Takes the same argument shape as WriteMessageSegment, so implementations can forward
        /// between them.
        /// </summary>
        void ReadDocumentSegment2(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6);
        void ReadDocumentItem(string p0);
    }
}
