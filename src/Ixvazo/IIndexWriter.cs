namespace Ixvazo
{
    /// <summary>
    /// Index sink. Most members end in an int[] argument.
    /// </summary>
    internal interface IIndexWriter
    {
        void WriteIndexList(string p0, int p1, string[] p2, string[] p3, int[] p4);
        void WriteIndexEntry(string p0, bool p1, int p2, SftpFileAttributes p3, int[] p4);
        void WriteIndexKey(string p0, bool p1, SftpFileAttributes p2, int[] p3);
        void WriteIndexRange(string p0, SftpFileAttributes p1, int[] p2);
        void WriteIndexCount(string p0, int[] p1);
        void WriteIndexNames(string p0, string[] p1, int[] p2);
        void WriteIndexSet(string p0, string[] p1, SftpFileAttributes p2, int[] p3);
        void WriteIndexMap(string p0, int p1, int p2, SftpFileAttributes p3, string[] p4, int[] p5);
        void WriteIndexSize(string p0, int[] p1);
        /// <summary>
        /// The only member here with a return value, an int.
        /// </summary>
        int ReadIndexBlock(string p0, long p1, int p2, byte[] p3, int[] p4);
        void WriteIndexBlock(string p0, byte[] p1, long p2, int[] p3);
        void WriteIndexPair(string p0, string p1, int p2, int[] p3);
        void WriteIndexOffset(string p0, int[] p1);
        /// <summary>
        /// Takes a ByteBuffer4, unlike the other members.
        /// </summary>
        void WriteIndexFlag(ByteBuffer4 p0, bool p1);
    }
}
