namespace Ixvazo
{
    /// <summary>
    /// Report sink with very long positional signatures. Every argument must be passed in exact
    /// order.
    /// </summary>
    internal interface IReportWriter
    {
        void WriteReportFlags(string p0, int p1, bool[] p2);
        void WriteReportText(string p0, int p1, string p2);
        void WriteReportValue(string p0, int p1, string p2);
        void WriteReportLabel(string p0, int p1, string p2);
        void WriteReportPair(string p0, string p1);
        void WriteReportEntry(string p0, int p1, string p2, string p3);
        void WriteReportGroup(string p0, string p1, string p2, string p3, string p4, bool[] p5, bool[] p6, string[] p7, string[] p8, string p9);
        void WriteReportTable(string p0, string p1, string p2, int p3, string[] p4, int[] p5);
        /// <summary>
        /// Sixteen arguments, many of them parallel arrays, which presumably must agree in length.
        /// </summary>
        void WriteReportMatrix(string p0, string p1, string p2, int p3, int[] p4, long[] p5, string[] p6, string[] p7, int[] p8, long[] p9, long[] p10, long[] p11, int[] p12, int[] p13, string[] p14, int[] p15);
        /// <summary>
        /// WriteReportRow and WriteReportDetail have identical signatures; only the member name
        /// routes the call.
        /// </summary>
        void WriteReportRow(string p0, string p1, string p2, int p3, long p4, string p5, string p6, int p7, long p8, long p9, long p10, int p11, int p12, string p13, bool p14, int[] p15);
        void WriteReportSummary(string p0, string p1, string p2, bool p3, int[] p4);
        void WriteReportDetail(string p0, string p1, string p2, int p3, long p4, string p5, string p6, int p7, long p8, long p9, long p10, int p11, int p12, string p13, bool p14, int[] p15);
        void WriteReportNote(string p0, string p1, string p2, bool p3, int[] p4);
        /// <summary>
        /// Nineteen arguments; the only string array sits at position 16.
        /// </summary>
        void WriteReportFull(string p0, string p1, string p2, int p3, int p4, int p5, long p6, string p7, string p8, int p9, long p10, long p11, long p12, int p13, int p14, string p15, string[] p16, bool p17, int[] p18);
        void WriteReportCount(string p0, string p1, string p2, long p3, int p4, int[] p5);
        void WriteReportFlag(string p0, string p1, string p2, long p3, bool p4, int[] p5);
        void WriteReportOption(string p0, string p1, string p2, string p3, int p4, bool p5, int[] p6);
        void WriteReportStatus(string p0, string p1, string p2, bool p3, int[] p4);
        void WriteReportSection(string p0, string p1, string p2, string p3, int[] p4);
    }
}
