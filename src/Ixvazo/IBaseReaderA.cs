namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter, so implementers must also provide all base write members.
    /// </summary>
    internal interface IBaseReaderA : IBaseWriter
    {
        void ReadBaseCode(int p0, string p1);
        void ReadBaseEntry(string p0, int p1, string p2);
        void ReadBaseValue(int p0, string p1);
        void ReadBaseLabel(int p0, string p1);
        void ReadBaseName(string p0);
        void ReadBaseBytes(string p0, byte[] p1);
        void ReadBaseBlock(string p0, string p1, byte[] p2, bool[] p3);
        void ReadBaseKey(string p0);
        void ReadBaseSegment(string p0, string p1, byte[] p2, bool[] p3);
        void ReadBaseData(string p0, string p1, byte[] p2);
        void ReadBaseTag(string p0);
        void ReadBaseTitle(string p0);
    }
}
