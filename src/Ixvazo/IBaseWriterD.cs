namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter; the buffer member takes seven positional arguments.
    /// </summary>
    internal interface IBaseWriterD : IBaseWriter
    {
        void WriteBaseCodeD(int p0, string p1);
        void WriteBaseEntryD(string p0, int p1, string p2);
        void WriteBaseValueD(int p0, string p1);
        void WriteBaseRecordD(int p0, string p1, string p2, string p3, string p4);
        void WriteBaseListD(int p0, string p1, string p2, string p3, string[] p4);
        void WriteBaseBufferD(int p0, string p1, string p2, string p3, long p4, int p5, byte[] p6);
        void WriteBaseTagD(int p0, string p1, string p2, string p3);
    }
}
