/*
 * Returns a bool for a FilePath and a name.
 */
namespace Ixvazo
{
    internal interface ITokenReader
    {
        bool ReadToken(FilePath file, string name);
    }
}
