namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2. Its block member uses the (int, long, int, byte[]) shape.
    /// </summary>
    internal interface IMessageReader : IBaseWriter2
    {
        void ReadMessageText(string p0, int p1, string p2);
        void ReadMessageHeader(string p0, string p1, bool p2, long p3, string p4);
        void ReadMessageCode(int p0);
        void ReadMessageLabel(int p0, string p1);
        void ReadMessageValue(int p0, string p1);
        void ReadMessageBuffer(string p0, string p1, string p2, byte[] p3);
        void ReadMessageFlag(int p0);
        void ReadMessageBlock(int p0, long p1, int p2, byte[] p3);
        void ReadMessageBytes(string p0, byte[] p1);
    }
}
