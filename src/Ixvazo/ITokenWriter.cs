/*
 * Token writer for three strings with bytes, four strings, a value list with flags, pairs and
 * coded text; its WriteTokenCode matches IBlockWriter's.
 */
namespace Ixvazo
{
    internal interface ITokenWriter
    {
        void WriteTokenData(string first, string second, string third, byte[] data);
        void WriteTokenEntry(string first, string second, string third, string fourth);
        void WriteTokenList(string name, string[] values, string text, bool[] flags);
        void WriteTokenPair(string name, string value);
        void WriteTokenCode(int code, string text);
    }
}
