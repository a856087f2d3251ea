namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter. The two byte[] members share one signature.
    /// </summary>
    internal interface IBaseReaderB : IBaseWriter
    {
        void ReadBaseCodeB(int p0, string p1);
        void ReadBaseEntryB(string p0, int p1, string p2);
        void ReadBaseValueB(int p0, string p1);
        void ReadBaseLabelB(int p0, string p1);
        void ReadBaseBufferB(byte[] p0);
        void ReadBaseDataB(byte[] p0);
    }
}
