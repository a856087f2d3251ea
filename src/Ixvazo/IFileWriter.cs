namespace Ixvazo
{
    /// <summary>
    /// File event sink. BeginFile and EndFile each take an int, so implementations can pair the two
    /// calls by that value.
    /// </summary>
    internal interface IFileWriter
    {
        void BeginFile(int p0);
        void WriteFileLine(int p0, string p1);
        void WriteFileFlags(int p0, int p1, bool[] p2);
        void WriteFileEntry(string p0, string p1);
        void WriteFileField(int p0, string p1, string p2);
        void WriteFileRange(int p0, long p1, long p2, int p3);
        /// <summary>
        /// Seven positional arguments with four strings before an int. Reordering compiles silently
        /// when only strings are swapped.
        /// </summary>
        void WriteFileRecord(string p0, string p1, string p2, int p3, string p4, long p5, string p6);
        void WriteFileHeader(string p0, string p1, string p2, int p3);
        /// <summary>
        /// Same signature as the block members of other sinks, including the bool[] array argument.
        /// </summary>
        void WriteFileBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteFileName(string p0);
        void EndFile(int p0);
        void WriteFileBuffer(int p0, long p1, int p2, byte[] p3);
    }
}
