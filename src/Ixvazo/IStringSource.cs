/*
 * Reports whether strings exist and returns them as an array.
 */
namespace Ixvazo
{
    internal interface IStringSource
    {
        string[] GetStrings();
        bool HasStrings();
    }
}
