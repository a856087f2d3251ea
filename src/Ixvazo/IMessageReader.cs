/*
 * Message reader over IBaseWriter2 with text, a header carrying a flag and long size, coded labels
 * and values, byte buffers and positioned blocks; its members repeat IFrameWriter's parameter
 * shapes.
 */
namespace Ixvazo
{
    internal interface IMessageReader : IBaseWriter2
    {
        void ReadMessageText(string name, int code, string text);
        void ReadMessageHeader(string name, string value, bool flag, long size, string text);
        void ReadMessageCode(int code);
        void ReadMessageLabel(int code, string text);
        void ReadMessageValue(int code, string text);
        void ReadMessageBuffer(string name, string value, string text, byte[] data);
        void ReadMessageFlag(int code);
        void ReadMessageBlock(int code, long position, int count, byte[] data);
        void ReadMessageBytes(string name, byte[] data);
    }
}
