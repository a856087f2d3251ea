/*
 * Path writer with positional p0 and p1 parameters; types and order are the contract.
 */
namespace Ixvazo
{
    internal interface IPathWriter
    {
        void WritePathCode(int p0, string p1);
        void WritePathPair(string p0, string p1);
        void WritePathEntry(string p0, string p1);
        void WritePathList(string p0, string[] p1);
    }
}
