/*
 * Queue writer over IBaseWriter2 with coded text, indexed entries, pairs, single and array flags,
 * reset and flush calls, and a byte buffer at a long position.
 */
namespace Ixvazo
{
    internal interface IQueueWriter : IBaseWriter2
    {
        void WriteQueueCode(int code, string text);
        void WriteQueueText(int code, string text);
        void WriteQueueEntry(string name, int index, string value);
        void WriteQueueLabel(int code, string text);
        void WriteQueuePair(int code, string first, string second);
        void WriteQueueFlag(bool value);
        void WriteQueueFlags(bool[] values);
        void ResetQueue();
        void FlushQueue();
        void WriteQueueBuffer(long position, byte[] data);
    }
}
