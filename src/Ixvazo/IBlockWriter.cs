/*
 * Three writes: a token code with message, four strings, or three strings with a byte payload.
 */
namespace Ixvazo
{
    internal interface IBlockWriter
    {
        void WriteTokenCode(int code, string message);
        void WriteBlockEntry(string first, string second, string third, string fourth);
        void WriteBlockBuffer(string first, string second, string third, byte[] data);
    }
}
