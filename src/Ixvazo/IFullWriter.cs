namespace Ixvazo
{
    /// <summary>
    /// Full writer; WriteFullXml is the only member taking a DavFileInfo.
    /// </summary>
    internal interface IFullWriter
    {
        bool IsWriterOpen();
        string GetWriterName();
        void WriteTokenCode(int p0, string p1);
        void WriteFullEntry(string p0, int p1, string p2, string p3, string p4);
        /// <summary>
        /// Same signature as WriteRecordSegment in IRecordWriter.
        /// </summary>
        void WriteFullSegment(string p0, int p1, string p2, string p3, string p4, long p5, int p6, byte[] p7, bool[] p8);
        void WriteFullList(string p0, int p1, string p2, string p3, string p4, string[] p5);
        void WriteFullPair(string p0, int p1, string p2, string p3, string p4);
        void WriteFullXml(string p0, DavFileInfo p1);
        void WriteFullRecord(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteFullDetail(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteFullNote(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteFullHeader(string p0, int p1, string p2, string p3, string p4);
        void WriteFullFooter(string p0, int p1, string p2, string p3, string p4);
        void WriteFullTag(string p0, int p1, string p2, string p3);
        void WriteFullTitle(string p0, int p1, string p2, string p3);
        void WriteFullLabel(string p0, int p1, string p2, string p3, string p4);
        void WriteFullValue(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteFullItem(string p0, int p1, string p2, string p3, string p4);
    }
}
