/*
 * Buffer sink taking offset-length writes, coded and named messages and flagged blocks, with flush
 * and reset; its ResetBuffer matches IBufferStream's, so one method can serve both.
 */
namespace Ixvazo
{
    internal interface IBufferWriter
    {
        void WriteBufferPart(byte[] data, int offset, int length);
        void WriteBufferCode(int code, string text);
        void WriteBufferBlock(byte[] data, string first, string second, string third, bool[] flags);
        void FlushBuffer();
        void WriteBufferRange(byte[] data, int offset, int length);
        void ResetBuffer();
        void WriteBufferSegment(byte[] data, string first, string second, string third, bool[] flags);
        void WriteBufferName(string name);
    }
}
