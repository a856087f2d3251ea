namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2, with a shared buffer member shape.
    /// </summary>
    internal interface IFrameWriter : IBaseWriter2
    {
        void WriteFrameText(string p0, int p1, string p2);
        void WriteFrameHeader(string p0, string p1, bool p2, long p3, string p4);
        void WriteFrameCode(int p0);
        void WriteFrameLabel(int p0, string p1);
        void WriteFrameValue(int p0, string p1);
        void WriteFrameFlag(int p0);
        void WriteFrameBuffer(int p0, long p1, int p2, byte[] p3);
        void WriteFrameBytes(string p0, byte[] p1);
    }
}
