namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter. Many members share the (string, int, string...) prefix, and only the
    /// count of trailing strings tells them apart.
    /// </summary>
    internal interface IRecordWriter : IBaseWriter
    {
        void WriteRecordCode(int p0, string p1);
        void WriteRecordEntry(string p0, int p1, string p2);
        void WriteRecordValue(int p0, string p1);
        void WriteRecordDetail(string p0, int p1, string p2, string p3, string p4);
        void WriteRecordBytes(string p0, byte[] p1);
        void WriteRecordData(string p0, byte[] p1);
        void WriteRecordHeader(string p0, string p1, string p2, bool p3, long p4, string p5, bool p6);
        void WriteRecordPair(string p0, int p1, string p2, string p3, string p4);
        void WriteRecordList(string p0, int p1, string p2, string p3, string p4, string[] p5);
        /// <summary>
        /// Nine arguments ending in a long, an int, a byte[] and a bool[].
        /// </summary>
        void WriteRecordSegment(string p0, int p1, string p2, string p3, string p4, long p5, int p6, byte[] p7, bool[] p8);
        void WriteRecordNumber(string p0, int p1, string p2, int p3);
        void WriteRecordField(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteRecordItem(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteRecordTitle(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteRecordTag(string p0, int p1, string p2, string p3, string p4);
        void WriteRecordName(string p0, int p1, string p2, string p3, string p4);
        void WriteRecordKey(string p0, int p1, string p2, string p3);
        void WriteRecordRange(string p0, int p1, string p2, string p3);
        void WriteRecordMark(string p0, int p1, string p2, string p3, string p4);
        /// <summary>
        /// Same signature as WriteRecordField, WriteRecordItem and WriteRecordTitle; only the
        /// member name differs.
        /// </summary>
        void WriteRecordStamp(string p0, int p1, string p2, string p3, string p4, string p5);
        void WriteRecordNote(string p0, int p1, string p2, string p3, string p4);
    }
}
