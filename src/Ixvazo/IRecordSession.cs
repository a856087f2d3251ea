namespace Ixvazo
{
    /// <summary>
    /// Combines IDataWriter and IBaseWriter2, so implementers carry both contracts.
    /// </summary>
    internal interface IRecordSession : IDataWriter, IBaseWriter2
    {
        void OpenRecord(string p0, string p1, string p2, string p3);
        void ReadRecordFlags(int p0, int p1, bool[] p2);
        void ReadRecordPair(string p0, string p1);
        void ReadRecordFull(string p0, string p1, string p2, long p3, string p4, string p5, string p6, string p7, string p8, bool p9, bool p10);
        void ReadRecordDetail(int p0, string p1, string p2, long p3, string p4, string p5, string p6);
        void ReadRecordName(string p0, string p1);
    }
}
