namespace Ixvazo
{
    /// <summary>
    /// Field sink. Most members take a string key first and differ only by name or by trailing
    /// types.
    /// </summary>
    internal interface IFieldWriter
    {
        void WriteFieldFlags(string p0, int p1, bool[] p2);
        void WriteFieldText(string p0, int p1, string p2);
        void WriteFieldValue(string p0, int p1, string p2);
        void WriteFieldLabel(string p0, int p1, string p2);
        void WriteFieldPair(string p0, string p1);
        void WriteFieldBytes(string p0, string p1, byte[] p2);
        void WriteFieldKey(string p0, string p1);
        void WriteFieldBlock(string p0, string p1, string p2, byte[] p3, bool[] p4);
        void WriteFieldSegment(string p0, string p1, string p2, byte[] p3, bool[] p4);
        void WriteFieldData(string p0, string p1, string p2, byte[] p3);
        void WriteFieldName(string p0, string p1);
        void WriteFieldTitle(string p0, string p1);
        void WriteFieldList(string p0, string p1, bool[] p2);
        void WriteFieldTag(string p0, string p1);
        void WriteFieldRecord(string p0, int p1, string p2, string p3);
        /// <summary>
        /// Nine arguments with two bool[] arrays in a row, so swapping them is not caught by the
        /// compiler.
        /// </summary>
        void WriteFieldGroup(string p0, string p1, string p2, string p3, string p4, bool[] p5, bool[] p6, string[] p7, string p8);
    }
}
