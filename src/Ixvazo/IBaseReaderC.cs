namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter. The record member takes seven consecutive ints, identified only by
    /// position.
    /// </summary>
    internal interface IBaseReaderC : IBaseWriter
    {
        void ReadBaseCodeC(int p0, string p1);
        void ReadBaseEntryC(string p0, int p1, string p2);
        void ReadBaseValueC(int p0, string p1);
        void ReadBaseLabelC(int p0, string p1);
        void ReadBaseNameC(string p0);
        void ReadBaseBytesC(string p0, byte[] p1);
        void ReadBaseTitleC(string p0);
        void ReadBaseDetailC(string p0, string p1, string p2, int p3, string p4, int p5, bool[] p6);
        void ReadBaseBlockC(string p0, string p1, byte[] p2, bool[] p3);
        void ReadBaseDataC(string p0, string p1, byte[] p2);
        void ReadBaseTagC(string p0);
        void ReadBaseRecordC(string p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, bool[] p8);
        void ReadBaseKeyC(string p0);
    }
}
