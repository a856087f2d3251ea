namespace Ixvazo
{
    /// <summary>
    /// Read-side twin of IFileWriter with matching Begin/End and buffer members. Keep both in step
    /// when changing shared shapes.
    /// </summary>
    internal interface IFileReader
    {
        void BeginRead(int p0);
        void ReadFileLine(int p0, string p1);
        void ReadFileFlags(int p0, int p1, bool[] p2);
        void ReadFileEntry(string p0, string p1);
        void ReadFileField(int p0, string p1, string p2);
        void ReadFileRecord(string p0, string p1, int p2, string p3, string p4, string p5);
        void ReadFileRange(int p0, long p1, long p2, int p3);
        /// <summary>
        /// Twelve positional arguments; only the types at positions 3, 6 and 10 differ from string,
        /// so most swaps are not caught at compile time.
        /// </summary>
        void ReadFileHeader(string p0, string p1, string p2, int p3, string p4, string p5, long p6, string p7, string p8, string p9, bool p10, string p11);
        void ReadFileBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void ReadFileName(string p0);
        void EndRead(int p0);
        void ReadFileBuffer(int p0, long p1, int p2, byte[] p3);
    }
}
