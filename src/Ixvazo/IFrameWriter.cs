/*
 * Frame writer over IBaseWriter2 with coded text, a header carrying a flag and long size, indexed
 * labels and values, and positioned byte buffers.
 */
namespace Ixvazo
{
    internal interface IFrameWriter : IBaseWriter2
    {
        void WriteFrameText(string name, int code, string text);
        void WriteFrameHeader(string name, string value, bool flag, long size, string text);
        void WriteFrameCode(int count);
        void WriteFrameLabel(int index, string name);
        void WriteFrameValue(int index, string label);
        void WriteFrameFlag(int index);
        void WriteFrameBuffer(int kind, long position, int length, byte[] data);
        void WriteFrameBytes(string name, byte[] data);
    }
}
