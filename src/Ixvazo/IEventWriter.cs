/*
 * Event writer over IBaseWriter2 with coded text, name-value pairs, a six-field record ending in a
 * bool, counts and positioned byte buffers.
 */
namespace Ixvazo
{
    internal interface IEventWriter : IBaseWriter2
    {
        void WriteEventCode(int code, string description);
        void WriteEventText(int code, string description);
        void WriteEventFlag(int value);
        void WriteEventLabel(int code, string description);
        void WriteEventPair(string name, string value);
        void WriteEventRecord(string name, string value, string expires, string domain, string path, bool secure);
        void WriteEventCount(int value);
        void WriteEventBuffer(int kind, long position, int percent, byte[] data);
        void WriteEventBytes(string name, byte[] data);
    }
}
