/*
 * One callback taking a name, an int index and a value string.
 */
namespace Ixvazo
{
    internal interface IKeyReader
    {
        void ReadKeyEntry(string name, int index, string value);
    }
}
