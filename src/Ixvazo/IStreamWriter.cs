/*
 * Stream writer for data chunks with names and two ints, flagged data, coded text, ranges, labels
 * and names; its WriteChunk overloads IChunkSink's in any class implementing both.
 */
namespace Ixvazo
{
    internal interface IStreamWriter
    {
        void WriteChunk(byte[] data, string name, string text, string detail, int first, int second);
        void WriteFlagged(byte[] data, string name, string text, string detail, bool flag);
        void WriteCode(int code, string text);
        void WriteRange(string name, int first, string text, int second);
        void WriteLabel(int code, string name, string text);
        void WriteName(string name);
    }
}
