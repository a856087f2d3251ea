namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2; its members mirror IDirectoryWriter.
    /// </summary>
    internal interface IEventWriter : IBaseWriter2
    {
        void WriteEventCode(int p0, string p1);
        void WriteEventText(int p0, string p1);
        void WriteEventFlag(int p0);
        void WriteEventLabel(int p0, string p1);
        void WriteEventPair(string p0, string p1);
        void WriteEventRecord(string p0, string p1, string p2, string p3, string p4, bool p5);
        void WriteEventCount(int p0);
        void WriteEventBuffer(int p0, long p1, int p2, byte[] p3);
        void WriteEventBytes(string p0, byte[] p1);
    }
}
