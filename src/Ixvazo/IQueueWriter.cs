namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2. Reset and flush take no arguments.
    /// </summary>
    internal interface IQueueWriter : IBaseWriter2
    {
        void WriteQueueCode(int p0, string p1);
        void WriteQueueText(int p0, string p1);
        void WriteQueueEntry(string p0, int p1, string p2);
        void WriteQueueLabel(int p0, string p1);
        void WriteQueuePair(int p0, string p1, string p2);
        void WriteQueueFlag(bool p0);
        void WriteQueueFlags(bool[] p0);
        void ResetQueue();
        void FlushQueue();
        void WriteQueueBuffer(long p0, byte[] p1);
    }
}
