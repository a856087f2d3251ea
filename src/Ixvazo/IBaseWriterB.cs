namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter; WriteBaseBuffer and WriteBaseData share one signature.
    /// </summary>
    internal interface IBaseWriterB : IBaseWriter
    {
        void WriteBaseCode(int p0, string p1);
        void WriteBaseEntry2(string p0, int p1, string p2);
        void WriteBaseValue(int p0, string p1);
        void WriteBaseLabel(int p0, string p1);
        void WriteBaseBuffer(byte[] p0);
        void WriteBaseData(byte[] p0);
    }
}
