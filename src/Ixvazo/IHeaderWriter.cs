/*
 * Extends IBlockWriter with one call passing a name, a path and three bools.
 */
namespace Ixvazo
{
    internal interface IHeaderWriter : IBlockWriter
    {
        void WriteHeaderFlags(string name, string path, bool isEmpty, bool isIllegal, bool isDuplicate);
    }
}
