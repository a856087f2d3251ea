/*
 * Receives coded text, a name-value pair with an int type, or a pair of strings.
 */
namespace Ixvazo
{
    internal interface ITitleReader
    {
        void ReadTitleCode(int code, string text);
        void ReadTitleEntry(string name, string value, int valueType);
        void ReadTitlePair(string keyId, string algorithmName);
    }
}
