/*
 * Receives coded text, a name-value pair with an int type, or a plain pair.
 */
namespace Ixvazo
{
    internal interface INameReader
    {
        void ReadNameCode(int code, string text);
        void ReadNameEntry(string name, string value, int type);
        void ReadNamePair(string name, string value);
    }
}
